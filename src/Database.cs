/*
 * Builds and holds the state of a story game: which character or container holds which item, named
 * flags such as the player's location, clickable icons, and a table of named action sequences. The
 * constructor creates the items before seeding who holds them, because seeding looks items up by
 * name. Get turns a player input into a sequence: it prefers a plot action that a binding matches
 * among the currently allowed player actions, and otherwise uses the sequence named by the input
 * itself. Those sequences' guards read, and their steps change, the shared holdings, flags and
 * icons. Initialize and Update turn lists of statement strings into holdings, locations and icon
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlotGraph;
using System.Text.RegularExpressions;

namespace Medium
{
	public class Database
	{
		/// <summary>
		/// Holdings keyed by owner name, such as a character, a container or "Player"; guards test
		/// them and sequence steps move items between owners here.
		/// </summary>
		private Lists lists;
		private ActionSequences actions;
        private Icons icons;
        private List<Item> items;
		private Fields fields;
		private Bindings bindings;
		/// <summary>
		/// Named values shared by guards, steps and bindings: PlayerLocation, GameOver and
		/// InventoryOpen, plus the last chosen "robbed" and "body" targets that the Steal and
		/// Pickup bindings read back.
		/// </summary>
		private Fluents fluents;
        private Sequence actionNotInPlotgraph;

        /// <summary>
        /// Static, so all Database instances share one; each constructor call replaces it, and it
        /// is the first thing the constructor builds.
        /// </summary>
        internal static Strings strings;

		/// <summary>
		/// Set on every Get call; the Report guards read it later, so they see the list passed to
		/// the most recent Get.
		/// </summary>
		private List<string> playerActions;

		/// <summary>
		/// Resolves an input in two stages. With an allowed-action list and a binding for the
		/// lowercased input, the binding's matcher is tried on each action in lowercase, and the
		/// first hit names the sequence. Otherwise, or when nothing matches, it returns the
		/// sequence registered under the input string itself. That fallback is how the "cannot do
		/// this now" narrations for Buy, Steal, Attack, Pickup and TakeOut are reached.
		/// </summary>
		public Sequence Get(string input, List<string> playerActions = null)
		{
            // Stored even when null, which clears the list from an earlier call.
            this.playerActions = playerActions;

			if ( playerActions != null && bindings.Contains(input.ToLower()) )
			{
				Func<string, bool> match = bindings[input];

				var action = playerActions.FirstOrDefault(z => match(z.ToLower()));

				if (action != null) return actions.Get(action);
			}
            return actions.Get(input);
		}

		/// <summary>
		/// Items must exist before the holdings are seeded, because GetItem searches them.
		/// Grandmother starts with PlayerCoin, which the Selected Grandma guard checks before
		/// handing it over.
		/// </summary>
		public Database()
		{
			strings = new Strings();
			fluents = new Fluents();
			fluents.Set("PlayerLocation", "Market".GetString());
			icons = new Icons();
			fields = new Fields();
			items = Items();

            lists = new Lists();
            lists.Add("Merchant".GetString(), GetItem("Medicine".GetString()));
			lists.Add("Merchant".GetString(), GetItem("MerchantSword".GetString()));
			lists.Add("Grandmother".GetString(), GetItem("PlayerCoin".GetString()));
			lists.Add("Guard".GetString(), GetItem("GuardSword".GetString()));
			lists.Add("Bandit".GetString(), GetItem("BanditSword".GetString()));
			lists.Add("Camp.Chest".GetString(), GetItem("BanditCoin".GetString()));

            bindings = GetBindings();
			actions = GetAll();

            actionNotInPlotgraph = new Sequence("default", "empty")
                .Add("SetNarration", false, "'You cannot do this action at this time.'".GetString())
                .Add("ShowNarration", false);
		}

		/// <summary>
		/// Applies start-up statements; only those beginning with SetPosition or EnableIcon are
		/// used. Every SetPosition statement is handled before any EnableIcon statement, whatever
		/// their order in the list.
		/// </summary>
		public void Initialize(List<string> list)
		{
			var positions = list.Where(z => z.StartsWith("SetPosition"));
			foreach (var statement in positions)
			{
				// Splits on parentheses and commas: "SetPosition(Player, Market)" gives
				// "SetPosition", "Player" and " Market". GetArgs then drops the first and trims
				// the rest to ["Player", "Market"].
				var matches = Regex.Matches(statement, @"[^\(,\)]+");
				if(matches.Count > 0) 
				{
					var captures = GetArgs(matches).ToList();
					// The player's position becomes the PlayerLocation flag. Any other first
					// argument is added to the holdings of the second only when it names a known
					// item, so unknown names are ignored. At least two arguments are expected.
					if(captures[0].Equals("Player")) fluents.Set("PlayerLocation", captures[1]);
				    else if(GetItem(captures[0]) != null)
                    {
                        lists.Add(captures[1], GetItem(captures[0]));
                    }
				}
			}

            var enableIcons = list.Where(z => z.StartsWith("EnableIcon"));
            foreach(var statement in enableIcons)
            {
                var matches = Regex.Matches(statement, @"[^\(,\)]+");
                if(matches.Count > 0) 
                {
                    var captures = GetArgs(matches).ToList();
                    // The third argument is the icon target and the first its kind. The fifth, if
                    // present, is compared to "true" ignoring case, and a missing fifth gives
                    // false. For EnableIcon(a, b, c, d, TRUE) the call is Enable(c, a, "", "",
                    // true); the second and fourth arguments are not used.
                    icons.Enable(captures[2], captures[0], "", "", captures.Count > 4 && captures[4].ToLower().Equals("true"));
                }
            }
		}

		/// <summary>
		/// Yields every match after the first (the command name), trimmed. It is lazy, so callers
		/// call ToList before indexing.
		/// </summary>
		private IEnumerable<string> GetArgs(MatchCollection captures)
		{
			for(var i = 1; i < captures.Count; ++i) yield return captures[i].Value.Trim();
		}

		/// <summary>
		/// Registers every sequence. Several share a name and differ only in their If guard, which
		/// reads the shared flags and holdings when evaluated: Open on the cottage door wins while
		/// the player holds Medicine and narrates a refusal without it. Steps that list parameter
		/// names get those arguments as a, in the listed order.
		/// </summary>
		private ActionSequences GetAll()
		{
			var all = new ActionSequences(this);

            all.Add(
                new Sequence("input Open", "Cottage.Door")
                .If(d => d.lists.Contains("Player", "Medicine".GetString()))
                .Add((a, d) => Win(d), false)
            );

            all.Add(
                new Sequence("input Key Restart")
                .Add((a, d) => Reset(d), false)
            );

            all.Add(
                new Sequence("input Open", "Cottage.Door")
                .If(d => !d.lists.Contains("Player", "Medicine".GetString()))
                .Add("SetNarration", false, "'I have to get my grandmother`s medicine first!'".GetString())
                .Add("ShowNarration", false)
            );

			all.Add(
				new Sequence("input Selected Start")
				.Add("ShowNarration", false)
			);

			all.Add(
				new Sequence("input Cancel")
				.If(d => d.fluents.IsTrue("GameOver"))
				.Add("Quit", false)
			);

			all.Add(
				new Sequence("input Key Cancel")
					.If(d => d.fluents.IsTrue("GameOver"))
					.Add("Quit", false)
			);

			// While the game runs, Cancel closes the list and the narration and marks the
			// inventory closed; once GameOver is set, the variants above quit instead.
			all.Add(
				new Sequence("input Cancel")
				.If(d => d.fluents.IsFalse("GameOver"))
				.Add("ClearList", false)
				.Add((a, d) => { d.fluents.SetFalse("InventoryOpen"); })
				.Add("HideNarration", false)
				.Add("HideList", false)
			);

            // Key Cancel has three guarded variants: quit after GameOver, otherwise close the
            // inventory list if it is open, or else just hide the narration.
            all.Add(
				new Sequence("input Key Cancel")
				.If(d => d.fluents.IsFalse("GameOver") && d.fluents.IsTrue("InventoryOpen"))
				.Add("ClearList", false)
				.Add((a, d) => { d.fluents.SetFalse("InventoryOpen"); })
				.Add("HideList", false)
			);

            all.Add(
                new Sequence("input Key Cancel")
				.If(d => d.fluents.IsFalse("GameOver") && d.fluents.IsFalse("InventoryOpen"))
				.Add("HideNarration", false)
			);

			// Inventory is a toggle driven by InventoryOpen: when closed, the player's holdings
			// are listed and the flag is set; the next variant hides the list and clears the flag.
			all.Add(
				new Sequence("input Key Inventory")
				.If(d => d.fluents.IsFalse("InventoryOpen"))
				.Add("ClearList", false)
				.Add((a, d) => d.lists.GetAddToListActions("Player"))
				.Add("ShowList", true, "Player", "Inventory".GetString())
				.Add((a, d) => { d.fluents.SetTrue("InventoryOpen"); })
			);

			all.Add(
				new Sequence("input Key Inventory")
				.If(d => d.fluents.IsTrue("InventoryOpen"))
				.Add("HideList", false)
				.Add((a, d) => d.fluents.SetFalse("InventoryOpen"))
			);

            // A player walk only re-enables input; any other character walks to its exit door,
            // leaves through it and enters at the destination door.
            all.Add(
				new Sequence("Walk", "character", "from", "fromDoor", "toDoor", "to")
				.If((d, args) => args[0].Equals("Player")) // Player
				.Add("EnableInput", false)
			);

			all.Add(
				new Sequence("Walk", "character", "from", "fromDoor", "toDoor", "to")
				.If((d, args) => !args[0].Equals("Player"))
				.Add("WalkTo", false, "character", "fromDoor")
				.Add((a, d) => string.Format("Exit({0}, {1})", a[0], a[1]), true, "character", "fromDoor")
				.Add((a, d) => string.Format("Enter({0}, {1})", a[0], a[1]), false, "character", "toDoor")
			);

            // Full robbery. Input is hidden and disabled when either thief or owner is the player,
            // and re-enabled at the end. Draw and Sheathe take the thief and the name of the
            // thief's item whose sword value is True. The item moves from owner to thief in the
            // holdings, alongside the on-screen Take and Pocket.
            all.Add(
				new Sequence("Rob", "thief" ,"item", "owner", "place")
				.Add((a, d) =>
				{
					var actions = new List<string>();
					if(!a[0].Equals("Player")) actions.Add(string.Format("WalkTo({0}, {1})", a[0], a[1]));
					if(a[0].Equals("Player") || a[1].Equals("Player")) actions.Add("HideList()");
					return actions;
				}, false, "thief", "owner")
				.Add("StopMovement", false, "owner")
				.Add((a, d) =>
				{
					var actions = new List<string>();
					if(a[0].Equals("Player") || a[1].Equals("Player")) actions.Add("DisableInput()");
					// The arguments are (swordName, thief), so "Draw({1}, {0})" yields Draw(thief,
					// swordName).
					actions.Add(string.Format("Draw({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]));
					return actions;
				}, true, "thief", "owner")
				.Add("SetExpression", false, "owner", "'Scared'")
				.Add("Take", false, "thief", "item", "owner")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
                .Add((a, d) => { d.lists.Add(a[0], GetItem(a[1])); }, "thief", "item")
                .Add((a, d) => { d.lists.Remove(a[0], GetItem(a[1])); }, "owner", "item")
				.Add((a, d) => { var i = d.GetItem(a[0]); if(i == null) throw new PlotGraphException(string.Format("item {0} does not exist", a[0])); return d.GetItem(a[0])["Own"]; }, false, "item")
				.Add("Pocket", false, "thief", "item")
				.Add((a, d) => { if(a[0].Equals("Player")) return new List<string>()
				{
					string.Format("SetNarration('The {0} stole your {1}.')".GetString(), a[2], d.GetItem(a[1])["description"]?.ToLower()),
					"ShowNarration()"
				}; else return null; }, false, "owner", "item", "thief")
				.Add((a, d) => string.Format("Sheathe({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]), false, "thief")
				.Add((a, d) => { if(a[0].Equals("Player") || a[1].Equals("Player")) return "EnableInput()"; else return null; }, false, "owner", "thief")
				.Add("SetExpression", false, "owner", "'Neutral'")
			);

			// Short variant: an armed thief only walks up, and the owner draws.
			all.Add(
				new Sequence("Rob", "thief", "item", "owner")
				.If((d, args) => d.CharacterIsArmed(args[0]))
				.Add("WalkTo", false, "thief", "owner")
				.Add((a, d) => string.Format("Draw({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]), true, "owner")
			);

            // Against an armed target, the player's Rob only walks over and makes the target draw;
            // the variant below applies when the player is armed and the target is not.
            all.Add(
				new Sequence("input Rob", "owner")
				.If((d, args) => d.CharacterIsArmed(args[0]))
				.Add("WalkTo", false, "Player", "owner")
				.Add((a, d) => string.Format("Draw({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]), true, "owner")
			);
			
			// Fallback narration, reached through Get when no allowed rob action matches the Steal
			// binding.
			all.Add(
				new Sequence("input Steal", "item")
					.Add("SetNarration", false, "'You cannot steal this item at this time.'".GetString())
					.Add("ShowNarration", false)
			);

			// Stores the target in the robbed flag, which the Steal binding reads as the owner,
			// then lists the target's items with Steal icons.
			all.Add(
				new Sequence("input Rob", "robbed")
				.If((d, args) => d.CharacterIsArmed("Player") && !d.CharacterIsArmed(args[0]) )
				.Add("WalkTo", false, "Player", "robbed")
				.Add("ClearList", true)
				.Add((a, d) => { d.fluents.Set("robbed", a[0]); }, "robbed")
				.Add((a, d) => d.lists.GetAddToListActions(a[0]), false, "robbed")
				.Add((a, d) => d.lists.Get(a[0])?.Select(z => icons.Enable(z["name"], "Steal", "Steal", "Steal " + z["description"], true)).ToList(), false, "robbed")
				.Add("ShowList", true, "robbed", "'Items to steal'".GetString())
			);
			
			all.Add(
				new Sequence("input Trade", "other")
				.Add("WalkTo", false, "Player", "other")
				.Add("SetLeft", false, "Player")
				.Add("SetRight", false, "other")
				.Add("SetDialog", false, "'Take a look at my fine wares! [ShowMerchandise|Ok] [Nevermind|Never mind]'".GetString())
				.Add("ShowDialog", true)
			);

			// The two Report variants differ only in whether the Reported choice is offered. That
			// depends on whether any action from the last Get contains "report". Choosing it sends
			// Selected Reported, whose binding is "report*".
			all.Add(
				new Sequence("input Report", "other")
				.If(d => playerActions == null || !playerActions.Any(z => z.Contains("report")))
				.Add("WalkTo", false, "Player", "other")
				.Add("SetLeft", false, "Player")
				.Add("SetRight", false, "other")
				.Add("SetDialog('What is it, young man? [Nevermind|Never mind]')".GetString(), false)
				.Add("ShowDialog", true)
			);

			all.Add(
				new Sequence("input Report", "other")
				.If(d => playerActions != null && playerActions.Any(z => z.Contains("report")))
				.Add("WalkTo", false, "Player", "other")
				.Add("SetLeft", false, "Player")
				.Add("SetRight", false, "other")
				.Add("SetDialog('What is it, young man? [Reported|Tell the guard about the bandit] [Nevermind|Never mind]')".GetString(), false)
				.Add("ShowDialog", true)
			);

			// The player's own report just closes the dialog; anyone else walks to the person they
			// report to.
			all.Add(
				new Sequence("Report", "character", "other", "target", "place")
				.Add((a, d) => { 
                    if(a[0].Equals("Player")) return "HideDialog()";
                    else return string.Format("WalkTo({0}, {1})", a[0], a[1]);
                }, true, "character", "other")
			);

			all.Add(
				new Sequence("input Selected Nevermind")
				.Add("HideDialog", false)
			);

			// Lists the merchant's stock with Buy icons; Steal icons are also registered for the
			// same items, with the final flag false.
			all.Add(
				new Sequence("input Selected ShowMerchandise")
				.Add("HideDialog", false)
				.Add("ClearList", false)
				.Add((a, d) => d.lists.GetAddToListActions(a[0]), false, "Merchant")
				.Add((a, d) => d.lists.Get(a[0])?.Select(z => d.icons.Enable(z["name"], "Buy", "Buy", "Buy " + z["name"], true)).ToList(), false, "Merchant".GetString())
                .Add((a, d) => d.lists.Get(a[0])?.Select(z => d.icons.Enable(z["name"], "Steal", "Steal", "Steal " + z["name"], false)).ToList(), false, "Merchant".GetString())
				.Add("ShowList", true, "Merchant".GetString(), "'Merchandise'".GetString())
			);

            // Applies only when the buyer holds the price item. Item and price swap owners in the
            // holdings: the item goes from merchant to buyer and the price from buyer to merchant.
            // When the player buys, the list is hidden first.
            all.Add(
				new Sequence("Buy", "buyer", "item", "Merchant", "price", "place")
				.If((d, args) => d.lists.Contains(args[0], args[3]))
				.Add("WalkTo", false, "buyer", "Merchant".GetString())
				.Add("SetPosition", true, "item", "nowhere")
                .Add((a, d) => a[0].Equals("Player") ? "HideList()" : null, false, "buyer")
				.Add("Give", false, "Merchant".GetString(), "item", "buyer")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
                .Add((a, d) => { d.lists.Remove(a[0], d.GetItem(a[1])); }, "Merchant".GetString(), "item")
                .Add((a, d) => { d.lists.Add(a[0], d.GetItem(a[1])); }, "buyer", "item")
                .Add((a, d) => { d.lists.Remove(a[0], d.GetItem(a[1])); }, "buyer", "price")
                .Add((a, d) => { d.lists.Add(a[0], d.GetItem(a[1])); }, "Merchant".GetString(), "price")
				.Add((a, d) => { var i = d.GetItem(a[0]); if(i == null) throw new PlotGraphException(string.Format("item {0} does not exist", a[0])); return d.GetItem(a[0])["Own"]; }, false, "item")
				.Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
				.Add("Pocket", false, "buyer", "item")
			);

			// Three guarded Buy fallbacks: holding neither coin gives the pay message, while
			// holding a coin or the item itself gives the "at this time" message.
			all.Add(
				new Sequence("input Buy", "item")
				.If((d, args) => !d.lists.Contains("Player", GetItem("PlayerCoin".GetString())) && !d.lists.Contains("Player", GetItem("BanditCoin".GetString())))
				.Add("SetNarration", false, "'You cannot pay for this item.'".GetString())
				.Add("ShowNarration", true)
			);

			all.Add(
				new Sequence("input Buy", "item")
				.If((d, args) => d.lists.Contains("Player", GetItem("PlayerCoin".GetString())) || d.lists.Contains("Player", GetItem("BanditCoin".GetString())))
				.Add("SetNarration", false, "'You cannot buy this item at this time.'".GetString())
				.Add("ShowNarration", true)
			);

            all.Add(
				new Sequence("input Buy", "item")
				.If((d, args) => d.lists.Contains("Player", args[0])) // Player has the item
				.Add("SetNarration", false, "'You cannot buy this item at this time.'".GetString())
				.Add("ShowNarration", true)
			);

			// An unarmed attacker facing an armed victim only makes the victim draw.
			all.Add(
				new Sequence("Attack", "attacker", "victim", "place")
				.If((d, args) => !d.CharacterIsArmed(args[0]) && d.CharacterIsArmed(args[1]))
				.Add((a, d) => string.Format("Draw({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]), true, "victim")
			);

			all.Add(
				new Sequence("input Attack", "victim")
				.Add("SetNarration", false, "'You cannot attack this person at this time.'".GetString())
				.Add("ShowNarration", true)
			);

			// Armed attack: the victim dies and gets a Loot icon, and input is disabled during it
			// when the player takes part.
			all.Add(
				new Sequence("Attack", "attacker", "victim", "place")
				.If((d, args) => d.CharacterIsArmed(args[0]))
				.Add("WalkTo", false, "attacker", "victim")
				.Add("StopMovement", false, "victim")
				.Add((a, d) => 
                {
					var actions = new List<string>();
					if(a[0].Equals("Player") || a[1].Equals("Player")) actions.Add("DisableInput()");
					actions.Add(string.Format("Draw({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]));
					return actions;
                }, true, "attacker", "victim")
				.Add("SetExpression", false, "victim", "'Scared'")
				.Add("Attack", false, "attacker", "victim")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "victim")
				.Add("Die", false, "victim")
				.Add("SetExpression", false, "victim", "'Asleep'")
				.Add((a, d) => d.icons.Enable(a[0], "Loot", "Loot", "Loot " + a[0], true), false, "victim")
				.Add((a, d) => string.Format("Sheathe({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]), false, "attacker")
				.Add((a, d) => { if(!a[0].Equals("Player")) if(!a[1].Equals("Player")) return new List<string>(); else return new List<string>(){ "EnableInput()" }; else return Reset(d); }, false, "victim", "attacker")
			);

            // Lists the player's own holdings as Put choices. Each item's old icons are disabled
            // before its PutIn icon is enabled, and the list is titled with the owner name itself.
            all.Add(
				new Sequence("input Put", "container")
                .Add("WalkTo", false, "Player", "container")
                .Add("ClearList", true)
                .Add((a, d) => d.lists.GetAddToListActions(a[0]), false, "Player")
				.Add((a, d) => d.lists.Get(a[0])?.SelectMany(z => d.icons.DisableAll(z["name"])).ToList(), false, "Player")
                .Add((a, d) => d.lists.Get(a[0])?.Select(z => d.icons.Enable(z["name"], "PutIn", "Take", "Put " + z["description"], true)).ToList(), false, "Player")
				.Add((a, d) => string.Format("ShowList({0}, '{0}')", a[0]), false, "Player")
			);

			// Walks to and lists the Camp.Chest holdings, whatever container was clicked.
			all.Add(
				new Sequence("input Take", "container")
                .Add("WalkTo", false, "Player", "Camp.Chest")
                .Add("ClearList", true)
                .Add((a, d) => d.lists.GetAddToListActions(a[0]), false, "Camp.Chest".GetString())
				.Add((a, d) => d.lists.Get(a[0])?.SelectMany(z => d.icons.DisableAll(z["name"])).ToList(), false, "Camp.Chest".GetString())
                .Add((a, d) => d.lists.Get(a[0])?.Select(z => d.icons.Enable(z["name"], "TakeOut", "Take", "Take " + z["description"], true)).ToList(), false, "Camp.Chest".GetString())
				.Add((a, d) => string.Format("ShowList({0}, '{1}')", a[0], "Bandit`s Chest".GetString()), false, "Camp.Chest".GetString())
			);

			// Moves the item from chest to taker in the holdings after the Take and Pocket
			// commands. The removal step lists item before container, so there a[0] is the item
			// and a[1] the chest.
			all.Add(
				new Sequence("take-out", "taker", "item", "container", "place")
				.Add("HideList", false)
				.Add("WalkTo", false, "taker", "Camp.Chest")
				.Add("Take", true, "taker", "item", "Camp.Chest".GetString())
				.Add("Pocket", false, "taker", "item")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
                .Add((a, d) => { d.lists.Add(a[0], d.GetItem(a[1])); }, "taker", "item")
                .Add((a, d) => { d.lists.Remove(a[1], d.GetItem(a[0])); }, "item", "Camp.Chest".GetString())
				.Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
			);


			// Mirror of take-out: the chest gains the item, and the taker loses it in a removal
			// step that lists item before taker.
			all.Add(
				new Sequence("put-in", "taker", "item", "container", "place")
				.Add("HideList", false)
				.Add((a, d) => d.icons.DisableAll(a[0]), true, "item")
				.Add((a, d) => { d.lists.Add(a[0], d.GetItem(a[1])); }, "Camp.Chest".GetString(), "item")
                .Add((a, d) => { d.lists.Remove(a[1], d.GetItem(a[0])); }, "item", "taker")
				.Add("Put", false, "taker", "item", "Camp.Chest".GetString())
				.Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
			);
			
			// Fallback narrations for Pickup and TakeOut, reached when Get finds no allowed loot
			// or take-out action.
			all.Add(
				new Sequence("input Pickup", "item")
				.Add("SetNarration", false, "'You cannot take this item at this time.'".GetString())
				.Add("ShowNarration", true)
			);
			
			all.Add(
				new Sequence("input TakeOut", "item")
				.Add("SetNarration", false, "'You cannot take this item at this time.'".GetString())
				.Add("ShowNarration", true)
			);

			// Stores the body in the body flag, which the Pickup binding reads as the giver, then
			// lists the body's items with Pickup icons.
			all.Add(
				new Sequence("input Loot", "giver")
				.Add("WalkTo", false, "Player", "giver")
                .Add("ClearList", true)
                .Add((a, d) => { d.fluents.Set("body", a[0]); }, "giver")
                .Add((a, d) => d.lists.GetAddToListActions(a[0]), false, "giver")
				.Add((a, d) => d.lists.Get(a[0])?.SelectMany(z => d.icons.DisableAll(z["name"])).ToList(), false, "giver")
				.Add((a, d) => d.lists.Get(a[0])?.Select(z => d.icons.Enable(z["name"], "Pickup", "Take", "Take " + z["description"], true)).ToList(), false, "giver")
				.Add((a, d) => string.Format("ShowList({0}, '{0}')", a[0]), false, "giver")
			);

			// Looting splits on the taker. The player has already walked over in input Loot, so
			// only the list is hidden; another character walks to the body first.
			all.Add(
				new Sequence("Loot", "taker", "item", "giver", "place")
				.If((d, a) => a[0].Equals("Player")) // Player
				.Add("HideList", true)
				.Add("Take", false, "taker", "item", "giver")
				.Add("Pocket", false, "taker", "item")
				.Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
				.Add((a, d) => { d.lists.Add(a[0], d.GetItem(a[1])); }, "taker", "item")
				.Add((a, d) => { d.lists.Remove(a[1], d.GetItem(a[0])); }, "item", "giver")
				.Add((a, d) => d.icons.DisableAll(a[0]), false, "item", "giver")
			);
			
			all.Add(
				new Sequence("Loot", "taker", "item", "giver", "place")
				.If((d, a) => !a[0].Equals("Player")) // Not Player
				.Add("WalkTo", false, "taker", "giver")
				.Add("Take", true, "taker", "item", "giver")
				.Add("Pocket", false, "taker", "item")
				.Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
				.Add((a, d) => { d.lists.Add(a[0], d.GetItem(a[1])); }, "taker", "item")
				.Add((a, d) => { d.lists.Remove(a[1], d.GetItem(a[0])); }, "item", "giver")
				.Add((a, d) => d.icons.DisableAll(a[0]), false, "item", "giver")
			);

            // Leaving home removes the door's OpenInitial icon and sets the location flag to
            // Cottage, with input disabled while the exit and entrance play.
            all.Add(
				new Sequence("input Go", "Home.Door")
                .Add("WalkTo", false, "Player", "Home.Door")
				.Add("DisableInput", true)
                .Add((a, d) => d.icons.Disable("Home.Door", "OpenInitial"), false)
				.Add((a, d) => string.Format("Exit({0}, {1}, true)", a[0], a[1]), false, "Player", "Home.Door")
				.Add((a, d) => string.Format("Enter({0}, {1}, true)", a[0], a[1]), false, "Player", "Cottage.Door")
				.Add((a, d) => { d.fluents.Set("PlayerLocation", "Cottage"); })
				.Add("EnableInput", false)
			);

			// Until the player holds PlayerCoin, opening the home door brings up the grandmother's
			// dialog instead.
			all.Add(
				new Sequence("input OpenInitial", "Home.Door")
				.If((d, args) => !d.lists.Contains("Player", GetItem("PlayerCoin".GetString())))
				.Add("SetLeft", false, "Player")
				.Add("SetRight", false, "Grandmother".GetString())
				.Add((a, d) => "SetDialog('Come here before you leave. I have something important to tell you! [Nevermind|Ok]')".GetString(), false)
				.Add("ShowDialog", true)
			);

			all.Add(
				new Sequence("input Talk", "Grandmother")
				.Add("WalkTo", false, "Player", "Grandmother")
				.Add("SetLeft", false, "Player")
				.Add("SetRight", false, "Grandmother")
				.Add((a, d) => "SetDialog('I am growing weaker by the hour! Please, go to the market and get some medicine. This coin should be enough... [Grandma|I will not let you down, Grandma!]')".GetString(), false)
				.Add("ShowDialog", true)
                .Add((a, d) => icons.DisableAll("Grandmother"), false)
			);

			// Runs only while Grandmother still holds PlayerCoin, so the hand-over happens at most
			// once. Afterwards the home door's icons are replaced by a Go icon that leads to input
			// Go.
			all.Add(
				new Sequence("input Selected Grandma")
				.If((d) => d.lists.Contains("Grandmother".GetString(), GetItem("PlayerCoin".GetString())))
				.Add("HideDialog", true)
				.Add((a, d) => d.icons.DisableAll("PlayerCoin".GetString()), false)
				.Add("Give", false, "Grandmother", "PlayerCoin", "Player")
				.Add("Pocket", false, "Player", "PlayerCoin")
				.Add((a, d) => d.lists.Remove("Grandmother".GetString(), GetItem("PlayerCoin".GetString())))
				.Add((a, d) => d.lists.Add("Player", GetItem("PlayerCoin".GetString())))
				.Add((a, d) => d.icons.DisableAll("Home.Door"), false)
				.Add((a, d) => d.icons.Enable("Home.Door", "Go", "Open", "Go to the cottage".GetString(), true), false)
				.Add("SetNarration", false, "'You received a coin from your grandmother. You can press i to view your inventory.'".GetString())
				.Add("ShowNarration", false)
			);

			return all;
		}
            
        /// <summary>
        /// Turns statements into gate icon commands. Each statement starting with walk, in any
        /// case, yields the door the player leaves through: "walk(Player, Market, Market.Gate,
        /// Crossroads.Gate, Crossroads)" gives Market.Gate. The lookbehind needs lowercase walk(
        /// and Player; a failed match gives an empty string, which the length filter drops.
        /// </summary>
        public List<string> Update(List<string> list)
		{
			var pointers = new Dictionary<string, string>();
			pointers.Add("Market.Gate", "Go to the crossroads".GetString());
            pointers.Add("Crossroads.Gate", "Go to the market".GetString());

            var walks = list.Where(z => z.ToLower().StartsWith("walk")).Select(z => Regex.Match(z, @"(?<=walk\(Player,\s[^,]+,\s)[^,\)]+(?=,|\))").Value).Where(z => z.Length > 1).ToList();
			// Gates not left by any listed player walk have their icons disabled; the rest get an
			// Open icon with their pointer text. Union also drops duplicate command strings.
			var dontIncludes = pointers.Where(x => !walks.Contains(x.Key));

			return
				dontIncludes.SelectMany(z => icons.DisableAll(z.Key))
				.Union(pointers.Except(dontIncludes).Select(z => icons.Enable(z.Key, "Open", "Open", z.Value, true)))
			.ToList();
		}

        /// <summary>
        /// Win and Reset both set GameOver, after which Cancel and Key Cancel quit; they differ
        /// only in the narration returned.
        /// </summary>
        private List<string> Win(Database d)
        {
			d.fluents.SetTrue("GameOver");
            return new List<string>()
            {
                "SetNarration('You saved your grandmother!')".GetString(),
                "ShowNarration()"
            };
        }

        private List<string> Reset(Database d)
        {
			d.fluents.SetTrue("GameOver");
            return new List<string>()
            {
                "SetNarration('You failed!')".GetString(),
                "ShowNarration()"
            };
        }

        /// <summary>
        /// Maps inputs to plot action patterns used by Get. The selector functions read holdings
        /// and flags when called, so the Steal and Pickup patterns take the robbed and body flags
        /// set by earlier steps, and most take the current PlayerLocation.
        /// </summary>
        private Bindings GetBindings()
		{
			return new Bindings(this)
				.Add("input Attack {0}", "attack(Player, {0}, {1})", d => d.fluents["PlayerLocation"])
				.Add("input Buy {0}", "buy(Player, {0}, {3}, {1}, {2})", d => d.lists.Contains("Player", "PlayerCoin".GetString()) ? "PlayerCoin".GetString() : "BanditCoin".GetString(), d => d.fluents["PlayerLocation"], d => "Merchant".GetString())
				.Add("input Give {0}", "give(Player, {0}, {1}, {2})", d => d.fluents["receiver"], d => d.fluents["PlayerLocation"])
				.Add("input Pickup {0}", "loot(Player, {0}, {1}, {2})", d => d.fluents["body"], d => d.fluents["PlayerLocation"])
				.Add("input Selected Reported", "report*")
				.Add("input Steal {0}", "rob(Player, {0}, {1}, {2})", d => d.fluents["robbed"], d => d.fluents["PlayerLocation"])
				.Add("input TakeOut {0}", "take-out(Player, {0}, {1}, {2})", d => "Chest".GetString(), d => d.fluents["PlayerLocation"])
				.Add("input PutIn {0}", "put-in(Player, {0}, {1}, {2})", d => "Chest".GetString(), d => d.fluents["PlayerLocation"])
				.Add("input Open Crossroads.Gate", "walk(Player, Crossroads, Crossroads.Gate, Market.Gate, Market)".GetString())
				.Add("input Open Market.Gate", "walk(Player, Market, Market.Gate, Crossroads.Gate, Crossroads)".GetString())
				.Add("input arrived Player position Cottage.Exit", "walk(Player, Cottage, Cottage.Exit, Crossroads.EastEnd, Crossroads)".GetString())
				.Add("input arrived Player position Crossroads.WestEnd", "walk(Player, Crossroads, Crossroads.WestEnd, Camp.Exit, Camp)".GetString())
				.Add("input arrived Player position Crossroads.EastEnd", "walk(Player, Crossroads, Crossroads.EastEnd, Cottage.Exit, Cottage)".GetString())
				.Add("input arrived Player position Camp.Exit", "walk(Player, Camp, Camp.Exit, Crossroads.WestEnd, Crossroads)".GetString());
		}

		/// <summary>
		/// Asks the holdings whether the character has an item whose sword value is "True"; of the
		/// items built here, only the three swords set it.
		/// </summary>
		public bool CharacterIsArmed(string character)
		{
			return lists.Contains(character, "sword", bool.TrueString);
		}

        /// <summary>
        /// Returns null for a null or unknown name. SingleOrDefault would throw if two items shared
        /// a name; the catalogue below keeps names distinct.
        /// </summary>
        private Item GetItem(string name)
        {
            if(name == null) return null;
            return items.SingleOrDefault(z => z["name"].Equals(name));
        }

        /// <summary>
        /// The fixed item catalogue. The two coins share a description, as do the three swords, so
        /// only names tell items apart.
        /// </summary>
        private List<Item> Items()
        {
            return new List<Item>
            {
                new Item("Medicine".GetString()).Add("description", "Medicine".GetString()),
                new Item("PlayerCoin".GetString()).Add("description", "Coin".GetString()),
                new Item("BanditCoin".GetString()).Add("description", "Coin".GetString()),
                new Item("BanditSword".GetString()).Add("description", "Sword".GetString()).Add("sword", bool.TrueString),
                new Item("GuardSword".GetString()).Add("description", "Sword".GetString()).Add("sword", bool.TrueString),
                new Item("MerchantSword".GetString()).Add("description", "Sword".GetString()).Add("sword", bool.TrueString),
            };
        }
	}
}
