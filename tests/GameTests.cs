/*
 * Drives the private static state of Program through reflection: fields are read and written by
 * name, private static methods are invoked, and console output is captured. The constructor
 * reseeds the random source, resets the round and counters, and calls InitBattle, so each test
 * starts from the same fresh deal. Press passes a key to CommandWait and copies its second
 * argument back into the instance field loop, so later presses see whether the game asked to stop.
 * Most tests set turn, press keys, then check the pool size, hands, turn, counters and message.
 */
namespace Same5Number.Game.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Xunit;

    // Program keeps its state in static fields, so every test stays in this one class and
    // never runs in parallel with another.
    public class GameTests
    {
        /// <summary>
        /// Mirrors the second argument of CommandWait. It starts true and is overwritten after
        /// every Press, so a settlement that ends the game leaves it false.
        /// </summary>
        private bool loop = true;

        public GameTests()
        {
            // A fixed seed makes the deal and the enemy's choices repeat the same way on every
            // run.
            Set("random", new Random(1));
            Set("roundNum", 1);
            Set("playerTurnCount", 0);
            Set("commandMessage", "");
            // Runs last, after the fields it reads have been reset.
            Call("InitBattle");
        }

        /// <summary>
        /// Every lookup targets non-public static members. A misspelt name makes GetField or
        /// GetMethod return null, and the next call then throws NullReferenceException.
        /// </summary>
        private const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;

        private static T Get<T>(string name) => (T)typeof(Program).GetField(name, Static).GetValue(null);

        private static void Set(string name, object value) => typeof(Program).GetField(name, Static).SetValue(null, value);

        private static object Call(string name, params object[] args) => typeof(Program).GetMethod(name, Static).Invoke(null, args);

        private bool Press(ConsoleKey key)
        {
            // Invoke copies by-ref results back into the args array, which is why loop is read
            // back from args[1] and not from the local.
            object[] args = { key, loop };
            bool success = (bool)Call("CommandWait", args);
            loop = (bool)args[1];
            return success;
        }

        private static string Printed(string method, params object[] args)
        {
            // The original writer is kept so the finally block can restore it even if the invoked
            // method throws.
            TextWriter console = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                Call(method, args);
            }
            finally
            {
                Console.SetOut(console);
            }
            return writer.ToString();
        }

        [Fact]
        public void StartDealsFiveCardsEachFromFiftyAndShowsTheKeys()
        {
            Set("turn", Turn.Player);
            // Pool plus both hands: 40 + 5 + 5 = 50 cards, which should be five copies of each
            // digit 0 to 9.
            List<Card> all = Get<List<Card>>("cardList").Concat(Get<Card[]>("playerCardArray")).Concat(Get<Card[]>("enemyCardArray")).ToList();

            Assert.Equal(40, Get<List<Card>>("cardList").Count);
            Assert.Equal(50, all.Distinct().Count());
            Assert.Equal(25, all.Count(card => !card.IsVisible));
            Assert.All(Enumerable.Range(0, 10), digit => Assert.Equal(5, all.Count(card => card.Id == digit)));

            string screen = Printed("DisplayUpdata", "");
            Assert.Contains("ラウンド 1", screen);
            Assert.Contains("引ける数字の数 40", screen);
            Assert.Contains("あなたの数字　" + string.Concat(Get<Card[]>("playerCardArray").Select(card => card.IdChar + " ")), screen);
            Assert.Contains("相手の数字　" + string.Concat(Get<Card[]>("enemyCardArray").Select(card => card.IdChar + " ")), screen);
            Assert.Contains("Lキーで勝負", screen);
        }

        [Fact]
        public void WrongKeyOnPlayerTurnChangesNothing()
        {
            Set("turn", Turn.Player);
            Card[] before = (Card[])Get<Card[]>("playerCardArray").Clone();

            // Q is not a game key, so CommandWait returns false and the whole state stays
            // untouched.
            Assert.False(Press(ConsoleKey.Q));
            Assert.Equal(before, Get<Card[]>("playerCardArray"));
            Assert.Equal(40, Get<List<Card>>("cardList").Count);
            Assert.Equal(Turn.Player, Get<Turn>("turn"));
            Assert.Equal(0, Get<int>("playerTurnCount"));
        }

        /// <summary>
        /// The keys A, S, D, F and G map to hand positions 0 to 4.
        /// </summary>
        [Theory]
        [InlineData(ConsoleKey.A, 0)]
        [InlineData(ConsoleKey.S, 1)]
        [InlineData(ConsoleKey.D, 2)]
        [InlineData(ConsoleKey.F, 3)]
        [InlineData(ConsoleKey.G, 4)]
        public void SwapKeyDiscardsThatCardAndDrawsFromThePool(ConsoleKey key, int index)
        {
            Set("turn", Turn.Player);
            Card[] before = (Card[])Get<Card[]>("playerCardArray").Clone();
            // Copied with ToList because the press changes cardList in place.
            List<Card> pool = Get<List<Card>>("cardList").ToList();

            Assert.True(Press(key));

            Card[] after = Get<Card[]>("playerCardArray");
            Assert.Contains(after[index], pool);
            // The other four cards keep their order; only the chosen slot changes.
            Assert.Equal(before.Where((card, i) => i != index), after.Where((card, i) => i != index));
            Assert.Equal(39, Get<List<Card>>("cardList").Count);
            Assert.Equal(Turn.Enemy, Get<Turn>("turn"));
            Assert.Equal(1, Get<int>("playerTurnCount"));
            // The message names the Id of the discarded card, not the new one.
            Assert.StartsWith("あなたは、" + before[index].Id + "を捨て", Get<string>("commandMessage"));
        }

        [Fact]
        public void PlayerCallsShowdownWithL()
        {
            Set("turn", Turn.Player);

            // A showdown call ends the round, counts as a player action, and removes the showdown
            // prompt from the screen.
            Assert.True(Press(ConsoleKey.L));

            Assert.True(Get<bool>("isRoundEnd"));
            Assert.Equal(1, Get<int>("playerTurnCount"));
            Assert.Equal("あなたは勝負に出ました\n", Get<string>("commandMessage"));
            Assert.DoesNotContain("Lキーで勝負", Printed("DisplayUpdata", ""));
        }

        [Fact]
        public void EnemyTurnPausesThenSwapsOrCallsShowdown()
        {
            Set("turn", Turn.Enemy);
            Card[] before = (Card[])Get<Card[]>("enemyCardArray").Clone();

            // The first press on the enemy turn only announces the turn and leaves the enemy hand
            // as it was.
            Assert.True(Press(ConsoleKey.X));
            Assert.Equal("敵の番です\n", Get<string>("commandMessage"));
            Assert.Equal(before, Get<Card[]>("enemyCardArray"));
            Assert.DoesNotContain("Lキーで勝負", Printed("DisplayUpdata", ""));

            // Random(0) first gives 73 of 0..100, a swap; Random(6) gives 86, a showdown.
            Set("random", new Random(0));
            Press(ConsoleKey.X);
            Assert.Equal(39, Get<List<Card>>("cardList").Count);
            Assert.Equal(1, before.Zip(Get<Card[]>("enemyCardArray"), (old, now) => old != now).Count(changed => changed));
            Assert.Equal(Turn.Player, Get<Turn>("turn"));
            // After a swap the pause flag is cleared and play returns to the player. Enemy actions
            // never add to playerTurnCount.
            Assert.False(Get<bool>("turnStop"));
            Assert.Equal(0, Get<int>("playerTurnCount"));

            Set("turn", Turn.Enemy);
            // This press only repeats the announcement; the reseed after it decides what the
            // following press does.
            Press(ConsoleKey.X);
            Set("random", new Random(6));
            Press(ConsoleKey.X);
            Assert.True(Get<bool>("isRoundEnd"));
            Assert.Equal("敵は勝負に出ました\n", Get<string>("commandMessage"));
        }

        [Fact]
        public void EmptyPoolForcesShowdown()
        {
            Set("turn", Turn.Player);
            // With nothing to draw, a swap key forces a showdown. That sets isCardShow and is not
            // counted as a player action.
            Get<List<Card>>("cardList").Clear();

            Assert.True(Press(ConsoleKey.A));

            Assert.True(Get<bool>("isCardShow"));
            Assert.Equal("数字を引けない為、あなたは勝負に出ました\n", Get<string>("commandMessage"));
            Assert.Equal(0, Get<int>("playerTurnCount"));
        }

        [Fact]
        public void ShowdownRevealsThenSettles()
        {
            (bool loop, int round, string message) Settle(int[] player, int[] enemy)
            {
                // Settle re-deals from round 1, overwrites both hands with the given Ids, and
                // marks the round ended. Its first press reveals every card and its second settles
                // the round.
                Set("roundNum", 1);
                Call("InitBattle");
                // Reset because an earlier Settle that lost leaves loop false.
                loop = true;
                for (int i = 0; i < 5; i++)
                {
                    Get<Card[]>("playerCardArray")[i] = new Card { Id = player[i] };
                    Get<Card[]>("enemyCardArray")[i] = new Card { Id = enemy[i] };
                }
                Set("isRoundEnd", true);

                Press(ConsoleKey.X);
                Assert.All(Get<Card[]>("playerCardArray").Concat(Get<Card[]>("enemyCardArray")), card => Assert.True(card.IsVisible));

                Press(ConsoleKey.X);
                return (loop, Get<int>("roundNum"), Get<string>("commandMessage"));
            }

            // Win: 9,9,9,8,1 beats 1 to 5. The round goes to 2, the game continues, the pool is
            // refilled to 40 and the reveal flag is cleared.
            var win = Settle(new[] { 9, 9, 9, 8, 1 }, new[] { 1, 2, 3, 4, 5 });
            Assert.Equal((true, 2), (win.loop, win.round));
            Assert.StartsWith("あなたの勝利", win.message);
            Assert.False(Get<bool>("isCardShow"));
            Assert.Equal(40, Get<List<Card>>("cardList").Count);

            // Tie: both hands hold the same digits in a different order, so the round stays at 1.
            var tie = Settle(new[] { 1, 2, 3, 4, 5 }, new[] { 5, 4, 3, 2, 1 });
            Assert.Equal((true, 1), (tie.loop, tie.round));
            Assert.StartsWith("引き分け", tie.message);

            // Loss: 1,2,3,4,5 against 1,2,3,4,6 ends the game. Five zeros beat 9,9,9,9,8, the
            // reverse loses, and 1,1,1,1,1 loses to 2,2,2,2,2.
            Assert.False(Settle(new[] { 1, 2, 3, 4, 5 }, new[] { 1, 2, 3, 4, 6 }).loop);
            var fiveSame = Settle(new[] { 0, 0, 0, 0, 0 }, new[] { 9, 9, 9, 9, 8 });
            Assert.Equal((true, 2), (fiveSame.loop, fiveSame.round));
            Assert.False(Settle(new[] { 9, 9, 9, 9, 8 }, new[] { 0, 0, 0, 0, 0 }).loop);
            Assert.False(Settle(new[] { 1, 1, 1, 1, 1 }, new[] { 2, 2, 2, 2, 2 }).loop);
        }

        [Fact]
        public void SaveWritesTheResultFile()
        {
            // Save writes 結果.txt relative to the current directory, so the test switches to a
            // temporary directory and switches back in finally.
            string directory = Directory.CreateTempSubdirectory().FullName;
            string current = Directory.GetCurrentDirectory();
            string printed;
            Set("roundNum", 3);
            Set("playerTurnCount", 7);

            try
            {
                Directory.SetCurrentDirectory(directory);
                printed = Printed("Save");
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }

            string text = File.ReadAllText(Path.Combine(directory, "結果.txt"));
            // With round 3 and 7 actions, the file holds exactly this text, and the same text is
            // printed to the console.
            Assert.Equal("ラウンド 3でゲームオーバー・・・、\n\nあなたは7回行動しました\n", text);
            Assert.Contains(text, printed);
            Directory.Delete(directory, true);
        }
    }
}
