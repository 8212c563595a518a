/*
 * Drives Database end to end the way the engine and planner do. Each fact builds a Database,
 * optionally seeds it with Initialize, then feeds it engine input lines or planned action lines
 * through Get and checks the commands that come out. A plan list passed alongside an input stands
 * for the planner's current actions, and it changes which sequences apply. State carries across
 * calls on the same Database, so the order of Run calls inside a fact matters. For example,
 * selecting Grandma first gives the Player a coin that later buys depend on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Medium;
using PlotGraph;
using Xunit;

// Database's string table is static and backed by one file, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Medium.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Builds a List&lt;string&gt; from its arguments; it serves both as a plan for Get and
        /// Update and as an expected command list for Assert.Equal.
        /// </summary>
        static List<string> Plan(params string[] actions)
        {
            return actions.ToList();
        }

        /// <summary>
        /// Runs the sequence for the line as the engine does: Next() until null or an empty list.
        /// </summary>
        static List<string> Run(Database database, string line, List<string> plan = null)
        {
            var commands = new List<string>();
            // Run assumes the line is handled, because a null sequence would fail on Next; facts
            // that expect null call Get directly instead.
            var sequence = database.Get(line, plan);
            List<UnityAction> actions;
            // Stops at null or an empty batch. As NextSkipsEmptyTasksAndStartsAgainAfterTheLast
            // shows, a call after the null starts the sequence again, so without this check the
            // loop would never end.
            while ((actions = sequence.Next()) != null && actions.Count > 0)
                commands.AddRange(actions.Select(z => z.command));
            return commands;
        }

        [Fact]
        public void CreateDatabase()
        {
            var database = new Database();
            // A fresh Database starts with the Guard armed and the Player unarmed, and several
            // facts below depend on that default.
            Assert.True(database.CharacterIsArmed("Guard"));
            Assert.False(database.CharacterIsArmed("Player"));
        }

        [Fact]
        public void TranslateTexts()
        {
            // The strings file sits beside the test binaries and is written before any Database is
            // created in this fact.
            string path = Path.Combine(AppContext.BaseDirectory, "strings.txt");
            // The duplicate 'Merchandise' key is expected to come out as 'Wares', so the first
            // mapping wins. Inventory@Bag@Home expects everything after the first @ as the value.
            // The line with no @ must not stop the Database from being created.
            File.WriteAllLines(path, Plan("no delimiter", "'Merchandise'@'Wares'", "'Merchandise'@'Goods'", "Inventory@Bag@Home"));
            try
            {
                var database = new Database();
                Assert.Contains("ShowList(Merchant, 'Wares')", Run(database, "input Selected ShowMerchandise"));
                Assert.Contains("ShowList(Player, Bag@Home)", Run(database, "input Key Inventory"));
                // Market@Market is not written by the test, so this checks that Database adds
                // untranslated texts to the file as a pair mapping each text to itself.
                Assert.Contains("Market@Market", File.ReadAllLines(path));
            }
            finally
            {
                // Deleting the file in finally keeps these translations out of later facts, which
                // also construct Database.
                File.Delete(path);
            }
        }

        [Fact]
        public void SetTheStartState()
        {
            var database = new Database();
            // Moving GuardSword onto the Player puts it in the inventory and arms the Player. The
            // unknown Nobody must not make Initialize fail.
            database.Initialize(Plan(
                "SetPosition(Player, Camp)",
                "SetPosition(GuardSword, Player)",
                "SetPosition(Nobody, Player)",
                "EnableIcon(Talk, Talk, Grandmother, 'Talk to grandma', true)"));
            Assert.True(database.CharacterIsArmed("Player"));
            // A non-empty inventory adds one AddToList per item between ClearList and ShowList.
            Assert.Equal(Plan("ClearList()", "AddToList(GuardSword, 'Sword')", "ShowList(Player, Inventory)"), Run(database, "input Key Inventory"));
            Assert.Contains("Attack(Player, Bandit)", Run(database, "input Attack Bandit", Plan("attack(Player, Bandit, Camp)")));
            // The Talk icon enabled by Initialize is turned off as the final step of the Talk
            // sequence.
            Assert.Equal("DisableIcon(Talk, Grandmother)", Run(database, "input Talk Grandmother").Last());
        }

        [Fact]
        public void GateIconsFromThePlan()
        {
            var database = new Database();
            // Update compares the plan with the icons currently shown. A planned walk through
            // Market.Gate enables its Open icon, and a later empty plan disables that same icon.
            Assert.Equal(Plan("EnableIcon(Open, Open, Market.Gate, 'Go to the crossroads', True)"),
                database.Update(Plan("walk(Player, Market, Market.Gate, Crossroads.Gate, Crossroads)")));
            Assert.Equal(Plan("DisableIcon(Open, Market.Gate)"), database.Update(Plan()));
        }

        [Fact]
        public void InterfaceInputs()
        {
            var database = new Database();
            Assert.Equal(Plan("ShowNarration()"), Run(database, "input Selected Start"));
            Assert.Equal(Plan("ClearList()", "ShowList(Player, Inventory)"), Run(database, "input Key Inventory"));
            // A second Inventory key press hides the list that the first press showed.
            Assert.Equal(Plan("HideList()"), Run(database, "input Key Inventory"));
            // Input Cancel closes narration and list together.
            Assert.Equal(Plan("ClearList()", "HideNarration()", "HideList()"), Run(database, "input Cancel"));
            Run(database, "input Key Inventory");
            // Key Cancel closes only the list here, and the narration closes on the next press.
            Assert.Equal(Plan("ClearList()", "HideList()"), Run(database, "input Key Cancel"));
            Assert.Equal(Plan("HideNarration()"), Run(database, "input Key Cancel"));
            Assert.Equal(Plan("HideDialog()"), Run(database, "input Selected Nevermind"));
        }

        [Fact]
        public void Home()
        {
            var database = new Database();
            // Opening the home door before talking to Grandmother gives a dialog instead of
            // leaving.
            Assert.Contains("SetDialog('Come here before you leave. I have something important to tell you! [Nevermind|Ok]')", Run(database, "input OpenInitial Home.Door"));
            Assert.Equal("WalkTo(Player, Grandmother)", Run(database, "input Talk Grandmother").First());
            var commands = Run(database, "input Selected Grandma");
            Assert.Contains("Give(Grandmother, PlayerCoin, Player)", commands);
            Assert.Contains("Pocket(Player, PlayerCoin)", commands);
            Assert.Contains("EnableIcon(Go, Open, Home.Door, 'Go to the cottage', True)", commands);
            // Once the Grandma selection has run, Get returns null for it, so it cannot be
            // repeated.
            Assert.Null(database.Get("input Selected Grandma"));
            // With the coin given, the Go icon on Home.Door now moves the Player from Home.Door to
            // Cottage.Door.
            commands = Run(database, "input Go Home.Door");
            Assert.Contains("Exit(Player, Home.Door, true)", commands);
            Assert.Contains("Enter(Player, Cottage.Door, true)", commands);
        }

        [Fact]
        public void TradeAndBuy()
        {
            var database = new Database();
            var plan = Plan("buy(Player, Medicine, Merchant, PlayerCoin, Market)");
            // Single also asserts that exactly one SetDialog command is produced.
            Assert.Contains("[ShowMerchandise|Ok]", Run(database, "input Trade Merchant").Single(z => z.StartsWith("SetDialog")));
            var commands = Run(database, "input Selected ShowMerchandise");
            Assert.Contains("EnableIcon(Buy, Buy, Medicine, 'Buy Medicine', True)", commands);
            Assert.Equal("ShowList(Merchant, 'Merchandise')", commands.Last());
            // Before Grandma has given the coin, the planned buy is refused for lack of payment.
            Assert.Contains("SetNarration('You cannot pay for this item.')", Run(database, "input Buy Medicine", plan));
            Run(database, "input Selected Grandma");
            // With the coin held but no plan passed, the refusal is about timing instead.
            Assert.Contains("SetNarration('You cannot buy this item at this time.')", Run(database, "input Buy Medicine"));
            commands = Run(database, "input Buy Medicine", plan);
            Assert.Contains("Give(Merchant, Medicine, Player)", commands);
            Assert.Contains("Pocket(Player, Medicine)", commands);
            // The inventory lists only Medicine, so the coin left it during the purchase.
            Assert.Equal(Plan("ClearList()", "AddToList(Medicine, 'Medicine')", "ShowList(Player, Inventory)"), Run(database, "input Key Inventory"));
        }

        [Fact]
        public void RobAndSteal()
        {
            var database = new Database();
            var plan = Plan("rob(Player, PlayerCoin, Grandmother, Market)");
            // The unarmed Player only walks up, and the Guard draws. Initialize is then called on
            // a Database already in use to arm the Player.
            Assert.Equal(Plan("WalkTo(Player, Guard)", "Draw(Guard, GuardSword)"), Run(database, "input Rob Guard"));
            database.Initialize(Plan("SetPosition(GuardSword, Player)"));
            var commands = Run(database, "input Rob Grandmother");
            Assert.Contains("EnableIcon(Steal, Steal, PlayerCoin, 'Steal Coin', True)", commands);
            Assert.Equal("ShowList(Grandmother, 'Items to steal')", commands.Last());
            // MerchantSword is not in the planned rob, so it is refused.
            Assert.Contains("SetNarration('You cannot steal this item at this time.')", Run(database, "input Steal MerchantSword", plan));
            Assert.Contains("Take(Player, PlayerCoin, Grandmother)", Run(database, "input Steal PlayerCoin", plan));
            Assert.Contains("AddToList(PlayerCoin, 'Coin')", Run(database, "input Key Inventory"));
            // A planned action line from another character goes through Get too and yields
            // narration for the Player.
            Assert.Contains("SetNarration('The Bandit stole your coin.')", Run(database, "rob(Bandit, PlayerCoin, Player, Crossroads)", plan));
        }

        [Fact]
        public void AttackAndLoot()
        {
            var database = new Database();
            database.Initialize(Plan("SetPosition(GuardSword, Player)"));
            var plan = Plan("attack(Player, Bandit, Market)", "loot(Player, BanditSword, Bandit, Market)");
            var commands = Run(database, "input Attack Bandit", plan);
            Assert.Contains("Attack(Player, Bandit)", commands);
            Assert.Contains("Die(Bandit)", commands);
            Assert.Contains("EnableIcon(Loot, Loot, Bandit, 'Loot Bandit', True)", commands);
            // The plan holds no attack on the Guard, so this attack is refused.
            Assert.Contains("SetNarration('You cannot attack this person at this time.')", Run(database, "input Attack Guard", plan));
            Assert.Contains("EnableIcon(Pickup, Take, BanditSword, 'Take Sword', True)", Run(database, "input Loot Bandit", plan));
            Assert.Contains("Take(Player, BanditSword, Bandit)", Run(database, "input Pickup BanditSword", plan));

            database = new Database();
            // With a fresh, unarmed Player, the planned attack line and the attack input with a
            // trailing location both only make the Guard draw.
            Assert.Equal(Plan("Draw(Guard, GuardSword)"), Run(database, "attack(Player, Guard, Market)"));
            Assert.Equal(Plan("Draw(Guard, GuardSword)"), Run(database, "input Attack Guard Market", Plan("attack(Player, Guard, Market)")));
            // The Bandit attacking the Player gives the failure narration.
            Assert.Contains("SetNarration('You failed!')", Run(database, "attack(Bandit, Player, Crossroads)"));
        }

        [Fact]
        public void Report()
        {
            var database = new Database();
            var plan = Plan("report(Player, Guard, Bandit, Market)");
            Assert.Contains("SetDialog('What is it, young man? [Nevermind|Never mind]')", Run(database, "input Report Guard"));
            // The Reported option appears only when the plan holds a report.
            Assert.Contains("SetDialog('What is it, young man? [Reported|Tell the guard about the bandit] [Nevermind|Never mind]')", Run(database, "input Report Guard", plan));
            Assert.Equal(Plan("HideDialog()"), Run(database, "input Selected Reported", plan));
        }

        [Fact]
        public void CampChest()
        {
            var database = new Database();
            database.Initialize(Plan("SetPosition(Medicine, Player)"));
            var plan = Plan("take-out(Player, BanditCoin, Chest, Market)", "put-in(Player, Medicine, Chest, Market)");
            var commands = Run(database, "input Take Camp.Chest");
            Assert.Contains("EnableIcon(TakeOut, Take, BanditCoin, 'Take Coin', True)", commands);
            Assert.Equal("ShowList(Camp.Chest, 'Bandit`s Chest')", commands.Last());
            // The TakeOut icon enabled by the chest list is used here to move BanditCoin to the
            // Player.
            Assert.Contains("Take(Player, BanditCoin, Camp.Chest)", Run(database, "input TakeOut BanditCoin", plan));
            Assert.Contains("EnableIcon(PutIn, Take, Medicine, 'Put Medicine', True)", Run(database, "input Put Camp.Chest"));
            Assert.Contains("Put(Player, Medicine, Camp.Chest)", Run(database, "input PutIn Medicine", plan));
            Assert.Equal(Plan("ClearList()", "AddToList(BanditCoin, 'Coin')", "ShowList(Player, Inventory)"), Run(database, "input Key Inventory"));
            // The Medicine just put in shows up in the chest list on the next Take.
            Assert.Contains("AddToList(Medicine, 'Medicine')", Run(database, "input Take Camp.Chest"));
        }

        [Fact]
        public void Walk()
        {
            var database = new Database();
            var plan = Plan("walk(Player, Market, Market.Gate, Crossroads.Gate, Crossroads)", "walk(Player, Camp, Camp.Exit, Crossroads.WestEnd, Crossroads)");
            Assert.Equal(Plan("EnableInput()"), Run(database, "input Open Market.Gate", plan));
            Assert.Equal(Plan("EnableInput()"), Run(database, "input arrived Player position Camp.Exit", plan));
            Assert.Equal(Plan("WalkTo(Guard, Market.Gate)", "Exit(Guard, Market.Gate)", "Enter(Guard, Crossroads.Gate)"),
                Run(database, "walk(Guard, Market, Market.Gate, Crossroads.Gate, Crossroads)", plan));
        }

        [Fact]
        public void Endings()
        {
            var database = new Database();
            // Without Medicine, the cottage door refuses, and the Restart key gives the failure
            // narration. After that, both Cancel forms quit.
            Assert.Contains("SetNarration('I have to get my grandmother`s medicine first!')", Run(database, "input Open Cottage.Door"));
            Assert.Contains("SetNarration('You failed!')", Run(database, "input Key Restart"));
            Assert.Equal(Plan("Quit()"), Run(database, "input Cancel"));
            Assert.Equal(Plan("Quit()"), Run(database, "input Key Cancel"));

            database = new Database();
            database.Initialize(Plan("SetPosition(Medicine, Player)"));
            // Medicine in the inventory at the start leads to the saved-grandmother ending.
            Assert.Contains("SetNarration('You saved your grandmother!')", Run(database, "input Open Cottage.Door"));
        }

        [Fact]
        public void UnhandledInput()
        {
            // An unknown verb has no sequence even when a plan is given, so Get returns null.
            Assert.Null(new Database().Get("input Dance Guard", Plan("walk(Player, Market, Market.Gate, Crossroads.Gate, Crossroads)")));
        }

        [Fact]
        public void FirstSequenceWhoseConditionHoldsWins()
        {
            // Both Rob sequences hold for an armed thief; the full robbery comes first in the list.
            var commands = Run(new Database(), "rob(Bandit, PlayerCoin, Player)");
            // Pocket is checked alongside Take because both Rob sequences could produce Take.
            Assert.Contains("Take(Bandit, PlayerCoin, Player)", commands);
            Assert.Contains("Pocket(Bandit, PlayerCoin)", commands);
        }

        [Fact]
        public void BindingsMatchSelectionAndArrivalKeysExactly()
        {
            var database = new Database();
            var plan = Plan("report(Player, Guard, Bandit, Market)", "walk(Player, Cottage, Cottage.Exit, Crossroads.EastEnd, Crossroads)");
            Assert.Equal(Plan("ShowNarration()"), Run(database, "input Selected Start", plan));
            // An arrival at Market.Gate matches nothing here. In Walk, by contrast, the Camp.Exit
            // arrival matched because the plan walked out through that point.
            Assert.Null(database.Get("input arrived Player position Market.Gate", plan));
        }

        [Fact]
        public void NextSkipsEmptyTasksAndStartsAgainAfterTheLast()
        {
            var sequence = new Database().Get("input Key Inventory");
            // The empty inventory makes the AddToList step give no command, so it is skipped and
            // the next batch is ShowList.
            Assert.Equal("ClearList()", sequence.Next().Single().command);
            Assert.Equal("ShowList(Player, Inventory)", sequence.Next().Single().command);
            // Null marks the end of one pass, and the next call starts again from ClearList.
            Assert.Null(sequence.Next());
            Assert.Equal("ClearList()", sequence.Next().Single().command);
        }

        [Fact]
        public void IconsAreRecordedAndDisabledOnce()
        {
            var database = new Database();
            Run(database, "input Selected Grandma");
            // Selecting ShowMerchandise twice must not record the Buy icon twice. The buy must
            // then disable the Buy and Steal icons for Medicine exactly once each.
            Run(database, "input Selected ShowMerchandise");
            Run(database, "input Selected ShowMerchandise");
            var commands = Run(database, "input Buy Medicine", Plan("buy(Player, Medicine, Merchant, PlayerCoin, Market)"));
            Assert.Single(commands, "DisableIcon(Buy, Medicine)");
            Assert.Single(commands, "DisableIcon(Steal, Medicine)");
        }

        [Fact]
        public void PlannedBuyOrRobOfAMissingItemThrows()
        {
            var database = new Database();
            // Selecting Grandma first gives the Player the coin, as TradeAndBuy shows.
            Run(database, "input Selected Grandma");
            // Naming an item the story lacks raises PlotGraphException for a planned buy and for a
            // planned rob alike.
            Assert.Throws<PlotGraphException>(() => Run(database, "buy(Player, Unicorn, Merchant, PlayerCoin, Market)"));
            Assert.Throws<PlotGraphException>(() => Run(new Database(), "rob(Bandit, Unicorn, Grandmother, Market)"));
        }
    }
}
