/*
 * Runs a console card game with the digits 0 to 9, in which the player and a computer enemy each
 * hold five cards and swap them for cards drawn from a shared deck. Main reads one key per step,
 * and CommandWait routes it by shared static state (isCardShow, isRoundEnd, turn, turnStop).
 * DisplayUpdata redraws the whole screen after every key. A round goes from dealing (InitBattle)
 * through turns to a reveal (RoundEndFunc) and a scoring step (WinnerCheck), which either starts
 * another round or ends the loop, after which Save writes the result.
 */
namespace Same5Number.Game
{
    using System;
    using System.Collections.Generic;

    static class Program
    {
        static void Main()
        {
            bool loop = true;

            // Deals the first round before the screen is first drawn, so the hands and the deck
            // count are already filled.
            InitBattle();
            DisplayUpdata("");

            while (loop)
            {
                ConsoleKey key = Console.ReadKey(true).Key;
                // loop is passed by ref because WinnerCheck, reached through CommandWait, clears
                // it when the player loses.
                bool success = CommandWait(key, ref loop);

                // A false result comes only from an unmapped key on the player's turn, so the
                // state is unchanged and the same prompt is redrawn with the error.
                string errorMessage = success ? "" : "コマンドが正しく入力されていません\nもう一度!";
                DisplayUpdata(errorMessage);
            }

            Save();

            // Waits for a key so the result stays readable before the program exits.
            Console.ReadKey(true);
        }

        /// <summary>
        /// Reports the round reached and the player's action count on the console and in 結果.txt in
        /// the working directory, replacing any earlier file.
        /// </summary>
        static void Save()
        {
            string text = "";

            text += "ラウンド " + roundNum + "でゲームオーバー・・・、\n\n";
            // playerTurnCount is never reset by InitBattle, so it totals the actions of every
            // round.
            text += "あなたは" + playerTurnCount + "回行動しました\n"; 
    
            Console.WriteLine(text);
            Console.WriteLine("結果.txt」を出力しました\n");

            System.IO.File.WriteAllText("結果.txt", text);
        }

        /// <summary>
        /// Advances the game by one step per key, and in the reveal and scoring steps any key just
        /// moves on. The checks run in this order: a revealed board is scored first, then an empty
        /// deck forces the round to end, then the side whose turn it is acts.
        /// </summary>
        static bool CommandWait(ConsoleKey key, ref bool loop)
        {
            if (isCardShow)
            {
                WinnerCheck(ref loop);

                return true;
            }

            // An empty deck is noticed only on the key after the last draw, so the last draw stays
            // on screen once before the reveal.
            if (cardList.Count == 0)
            {
                isRoundEnd = true;
            }

            if (isRoundEnd)
            {
                RoundEndFunc();

                return true;
            }

            switch (turn)
            {
                case Turn.Player:
                    return CommandWaitPlayer(key);

                case Turn.Enemy:
                    return CommandWaitEnemy();

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Scores the revealed hands: five equal digits beat a hand without them, and otherwise the
        /// higher digit sum wins. When both hands or neither hand are five of a kind, the sums
        /// decide. For example, player 3 3 3 3 3 beats enemy 9 9 9 8 9 although 15 &lt; 44, while
        /// player 9 8 7 9 9 (sum 42) loses to enemy 8 8 8 8 8.
        /// </summary>
        static void WinnerCheck(ref bool loop)
        {
            int enemyScore = 0;
            int playerScore = 0;
            bool playerEveryOneNumberSame = true;
            bool enemyEveryOneNumberSame = true;

            foreach (Card playerCard in playerCardArray)
            {
                playerScore += playerCard.Id;

                // Each card is compared with the first one, so the flag stays true only when all
                // five digits match.
                if (playerCardArray[0].Id != playerCard.Id)
                {
                    playerEveryOneNumberSame = false;
                }
            }

            foreach (Card enemyCard in enemyCardArray)
            {
                enemyScore += enemyCard.Id;

                if (enemyCardArray[0].Id != enemyCard.Id)
                {
                    enemyEveryOneNumberSame = false;
                }
            }

            if (playerEveryOneNumberSame == true && enemyEveryOneNumberSame == false)
            {
                commandMessage = "あなたの勝利！、\n" +
                                 "次のラウンドに進みます！";

                roundNum++;

                InitBattle();
                return;
            }
            // The losing branches only clear loop and leave the state as it is, and Main then goes
            // on to Save.
            if (playerEveryOneNumberSame == false && enemyEveryOneNumberSame == true)
            {
                loop = false; //ゲームオーバー
                return;
            }

            if (playerScore < enemyScore)
            {
                loop = false;
                return;
            }
            else if (playerScore > enemyScore)
            {
                commandMessage = "あなたの勝利！、\n" +
                                 "次のラウンドに進みます！";

                roundNum++;

                InitBattle();
            }
            else if (playerScore == enemyScore)
            {
                commandMessage = "引き分け・・・、\n" +
                                 "ラウンドの最初に戻ります";

                // A draw redeals without raising roundNum, so the same round is played again.
                InitBattle();
            }
        }

        /// <summary>
        /// Builds a message naming who called the showdown and turns every held card face up for
        /// the next key's WinnerCheck. A non-empty deck means a side chose to end the round. An
        /// empty deck means no card could be drawn, and turn then names the side that was due to
        /// move.
        /// </summary>
        static void RoundEndFunc()
        {
            if (cardList.Count > 0)
            {
                if (turn == Turn.Player)
                {
                    commandMessage = "あなた";
                }
                else
                {
                    commandMessage = "敵";
                }
            }
            else
            {
                commandMessage = "数字を引けない為、";

                if (turn == Turn.Player)
                {
                    commandMessage += "あなた";
                }
                else
                {
                    commandMessage += "敵";
                }
            }

            commandMessage += "は勝負に出ました\n";

            foreach (Card card in playerCardArray)
            {
                card.IsVisible = true;
            }

            foreach (Card card in enemyCardArray)
            {
                card.IsVisible = true;
            }

            // This flag makes the next CommandWait call go straight to WinnerCheck.
            isCardShow = true;
        }

        /// <summary>
        /// The five discard keys map to hand positions from A (leftmost) to G (rightmost).
        /// endCommand leaves turn on Player, so RoundEndFunc names the player.
        /// </summary>
        static bool CommandWaitPlayer(ConsoleKey key)
        {
            switch (key)
            {
                case endCommand:
                    isRoundEnd = true;
                    commandMessage = "あなたは勝負に出ました\n";
                    // Calling the showdown also counts as one action.
                    playerTurnCount++;

                    return true;

                case delete0Command:
                    playerTurnCount++;
                    SetNextCard(playerCardArray, "あなた", 0);
                    turn = Turn.Enemy;
                    return true;

                case delete1Command:
                    playerTurnCount++;
                    SetNextCard(playerCardArray, "あなた", 1);
                    turn = Turn.Enemy;
                    return true;

                case delete2Command:
                    playerTurnCount++;
                    SetNextCard(playerCardArray, "あなた", 2);
                    turn = Turn.Enemy;
                    return true;

                case delete3Command:
                    playerTurnCount++;
                    SetNextCard(playerCardArray, "あなた", 3);
                    turn = Turn.Enemy;
                    return true;

                case delete4Command:
                    playerTurnCount++;
                    SetNextCard(playerCardArray, "あなた", 4);
                    turn = Turn.Enemy;
                    return true;

                // Other keys use no action and return false, which makes Main show the error text.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Spreads the enemy move over two keys: the first only announces the turn and sets
        /// turnStop, and the second makes the decision.
        /// </summary>
        static bool CommandWaitEnemy()
        {
            if (turnStop == false)
            {
                commandMessage = "敵の番です\n";
                turnStop = true;
            }
            else 
            {
                // Next(0, 101) returns 0 to 100, which is 101 values. Values below 85 make the
                // enemy swap a card at a random position, so it draws with chance 85/101 (about
                // 84%) and otherwise calls the showdown.
                int rand = random.Next(0, 101);

                if (rand < (int)(100 * 0.85))
                {
                    SetNextCard(enemyCardArray, "敵", random.Next(enemyCardArray.Length));
                    turnStop = false;
                    turn = Turn.Player;
                }
                else
                {
                    // turn stays Enemy, so RoundEndFunc names the enemy.
                    isRoundEnd = true;
                    commandMessage = "敵は勝負に出ました\n";
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces the card at arrayIndex with a random deck card and removes that card from the
        /// deck. The message prints the discarded card's Id, so even a hidden digit is shown, but
        /// prints the drawn card through IdChar, so a hidden draw appears as "?".
        /// </summary>
        static void SetNextCard(Card[] array, string turnName, int arrayIndex)
        {
            // Callers reach here only with a non-empty deck, because CommandWait ends the round
            // first when cardList is empty.
            int rand = random.Next(0, cardList.Count);


            commandMessage = turnName
                           + "は、"
                           + array[arrayIndex].Id
                           + "を捨て、\n";

            commandMessage += cardList[rand].IdChar + " を引きました\n";
            array[arrayIndex] = cardList[rand];
            cardList.RemoveAt(rand);
        }

        static void InitBattle()
        {
            // Clearing first drops the undealt cards of the previous round, so every round starts
            // from a full fresh deck.
            cardList.Clear();
            SetCardList();

            // Next(0, 2) yields 0 or 1, which casts to Player or Enemy by the enum's order.
            turn = (Turn)random.Next(0, 2);
            turnStop = false;
            isRoundEnd = false;
            isCardShow = false;
            // The side that acts first is dealt first; both hands take random cards, so only which
            // random picks each side gets changes.
            switch (turn)
            {
                case Turn.Player:
                    SetCardArray(playerCardArray);
                    SetCardArray(enemyCardArray);
                    break;

                case Turn.Enemy:
                    SetCardArray(enemyCardArray);
                    SetCardArray(playerCardArray);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Adds cardLength copies of each digit from 0 to 9, which is 50 cards when cardLength is
        /// 5, and then hides exactly half of them (25). Each hidden card is removed from
        /// visibleCardList, so no card is picked twice. Hidden cards show as "?" in the player's
        /// own hand as well.
        /// </summary>
        static void SetCardList()
        {
            var visibleCardList = new List<Card>();

            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < cardLength; j++)
                {
                    var card = new Card()
                    {
                        Id = i,
                        IsVisible = true
                    };

                    cardList.Add(card);
                    visibleCardList.Add(card);
                }
            }

            int allCount = visibleCardList.Count;
            int hiddenCount = allCount / 2;

            for (int i = 0; i < hiddenCount; i++)
            {
                int index = random.Next(0, visibleCardList.Count);
                visibleCardList[index].IsVisible = false;
                visibleCardList.RemoveAt(index);
            }
        }

        /// <summary>
        /// Fills every slot by taking random cards out of the deck; dealing both hands from 50
        /// cards leaves 40 to draw.
        /// </summary>
        static void SetCardArray(Card[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                int index = random.Next(0, cardList.Count);

                array[i] = cardList[index];
                cardList.RemoveAt(index);
            }
        }

        /// <summary>
        /// Rebuilds the whole screen on each call. Cards print through IdChar, so hidden ones show
        /// as "?" until RoundEndFunc makes them visible.
        /// </summary>
        static void DisplayUpdata(string error)
        {
            string screen = "";

            screen += "　　○ラウンド " + roundNum + "\n\n";
            screen += "引ける数字の数 " + cardList.Count + "\n\n";
            screen += "　相手の数字　";
            foreach (Card card in enemyCardArray)
            {
                screen += card.IdChar + " ";
            }
            screen += "\n";
            screen += "あなたの数字　";
            foreach (Card card in playerCardArray)
            {
                screen += card.IdChar + " ";
            }
            screen += "\n\n";
            screen += commandMessage + "\n\n";

            // The key help is shown only while the player can act: the round has not ended, the
            // deck still has cards and it is the player's turn.
            if (isRoundEnd == false && 0 < cardList.Count)
            {
                if (turnStop == false && turn == Turn.Player)
                {
                    switch (turn)
                    {
                        case Turn.Player:
                            screen += "あなたの番です\n\n";
                            screen += endCommand + "キーで勝負\n";
                            screen += delete0Command + "キーで一番左の数字を捨てます\n";
                            screen += delete1Command + "キーで左から2番目の数字を捨てます\n";
                            screen += delete2Command + "キーで真ん中の数字を捨てます\n";
                            screen += delete3Command + "キーで右から2番目の数字を捨てます\n";
                            screen += delete4Command + "キーで一番右の数字を捨てます\n";
                            break;

                        case Turn.Enemy:
                            screen += "敵の番です\n";
                            break;

                        default:
                            throw new NotImplementedException();
                    }
                }
            }

            screen += error + "\n";

            Console.Clear();
            Console.WriteLine(screen);
        }

        private static int roundNum = 1;
        private static List<Card> cardList = new List<Card>();
        /// <summary>
        /// Both hands stay filled after InitBattle; slots are only ever replaced, never emptied.
        /// </summary>
        private static Card[] playerCardArray = new Card[cardLength];
        private static Card[] enemyCardArray = new Card[cardLength];
        private static Random random = new Random();

        /// <summary>
        /// Used both as the hand size and as the number of copies of each digit in the deck.
        /// </summary>
        private const int cardLength = 5;

        private const ConsoleKey endCommand = ConsoleKey.L;
        private const ConsoleKey delete0Command = ConsoleKey.A;
        private const ConsoleKey delete1Command = ConsoleKey.S;
        private const ConsoleKey delete2Command = ConsoleKey.D;
        private const ConsoleKey delete3Command = ConsoleKey.F;
        private const ConsoleKey delete4Command = ConsoleKey.G;

        private static int playerTurnCount;
        private static bool isRoundEnd;
        private static bool isCardShow;
        private static Turn turn;
        /// <summary>
        /// Set once the enemy's turn has been announced, so the next enemy step makes its move.
        /// </summary>
        private static bool turnStop;
        /// <summary>
        /// Holds the text of the last action, shown by DisplayUpdata under the hands.
        /// </summary>
        private static string commandMessage = "";
    }

    sealed class Card
    {
        public int Id;
        public bool IsVisible;

        /// <summary>
        /// Returns "?" while the card is hidden, so hidden digits stay unseen on screen until the
        /// reveal.
        /// </summary>
        public string IdChar
        {
            get
            {
                if (IsVisible == false)
                {
                    return "?";
                }
                else
                {
                    return Id.ToString();
                }
            }
        }
    }

    /// <summary>
    /// The member order matters, because InitBattle casts 0 and 1 to these values.
    /// </summary>
    enum Turn
    {
        Player,
        Enemy,
    }
}
