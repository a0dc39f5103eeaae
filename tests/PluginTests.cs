using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using Decal.Adapter.Wrappers;
using MyClasses.MetaViewWrappers;
using Xunit;

namespace SelveRio.Tests
{
    /// <summary>
    /// The plugin's work, each test through PluginCore in the stand-in host.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// Every plugin chat line these tests compare starts with this text.
        /// </summary>
        private const String PREFIX = "[SelveRio] ";

        private static void writeSettings(Game g, String body)
        {
            // The settings folder must already exist, so call this only after start.
            File.WriteAllText(g.settingsFolder + @"\settings.xml", "<PluginSettings>" + body + "</PluginSettings>");
        }

        [Fact]
        public void startBuildsViewAndFolder_stopUnhooks()
        {
            using (Game g = new Game())
            {
                g.start();
                // Counts the named controls built from the view resource; adding or removing a
                // named control in the view changes this number.
                Assert.Equal(74, g.host.view.controls.Count);
                Assert.True(Directory.Exists(g.settingsFolder));
                // A clean start leaves no error log behind.
                Assert.False(File.Exists(g.settingsFolder + @"\errorlog.txt"));
                g.filter.raiseLogin();
                g.filter.raiseLoginComplete();
                // After login the plugin handles this command and marks it eaten, so the host
                // returns true.
                Assert.True(g.core.raiseCommandLineText("/fn augs"));

                g.plugin.stop();
                Assert.True(g.host.view.disposed);
                // Sent to a stopped plugin; if its handlers were still hooked the stipend would be
                // stored and the next login would show a time instead of (unknown).
                g.core.raiseChatBoxMessage("Monroe gives you Stipend.");
                g.login();
                g.control<Button>("btnJumpToMe").click();
                Assert.Equal("(unknown)", g.text("txtLastStipend"));
            }
        }

        [Fact]
        public void loginFillsPresetsSortedAndCreatesDatabase()
        {
            using (Game g = new Game())
            {
                g.start();
                // The settings list ties out of order and with a duplicate; the expected combos
                // are sorted, deduplicated and start with an empty entry, so Zaikhal, Arwic,
                // Zaikhal becomes "", Arwic, Zaikhal.
                writeSettings(g, "<ties><string>Zaikhal</string><string>Arwic</string><string>Zaikhal</string></ties>" +
                    "<lifestones><string>Holtburg</string><string>Cragstone</string></lifestones>");
                g.filter.raiseLogin();
                Assert.Equal(new[] { "", "Arwic", "Zaikhal" }, g.control<ICombo>("choPrimary").Text);
                Assert.Equal(new[] { "", "Arwic", "Zaikhal" }, g.control<ICombo>("choSecondary").Text);
                Assert.Equal(new[] { "", "Cragstone", "Holtburg" }, g.control<ICombo>("choLs").Text);
                Assert.Equal(new[] { "", "Cragstone", "Holtburg" }, g.control<ICombo>("choLsTie").Text);
                // The database is named after the server and is created in the settings folder on
                // first login, then migrated from v0 to v5.
                Assert.Contains(PREFIX + "Created SQLite DB " + g.settingsFolder + @"\Frostfell.sqlite", g.chat);
                Assert.Contains(PREFIX + "Updated database schema from v0 to v5", g.chat);
            }
        }

        [Fact]
        public void loginMigratesVersion2AndKeepsCharacters()
        {
            using (Game g = new Game())
            {
                g.start();
                // Builds a version 2 schema by hand before login, so the plugin finds an existing
                // database instead of creating one.
                using (SQLiteConnection con = new SQLiteConnection("Data Source=" + g.settingsFolder + @"\Frostfell.sqlite"))
                {
                    con.Open();
                    SQLiteCommand cmd = con.CreateCommand();
                    cmd.CommandText = "CREATE TABLE _meta (key TEXT PRIMARY KEY, value TEXT);" +
                        "CREATE TABLE accounts (id TEXT PRIMARY KEY, name TEXT, alias TEXT);" +
                        "CREATE TABLE allegiance (id TEXT PRIMARY KEY, character TEXT, monarch TEXT, patron TEXT, vassal TEXT);" +
                        "CREATE TABLE characters (id TEXT PRIMARY KEY, race TEXT, level NUMERIC, name TEXT, account TEXT, monarch TEXT, patron TEXT, rank NUMERIC);" +
                        "CREATE TABLE quests (id TEXT PRIMARY KEY, name TEXT, character TEXT, status NUMERIC);" +
                        "CREATE TABLE recalls (id TEXT PRIMARY KEY, name TEXT, character TEXT, status NUMERIC);" +
                        "CREATE TABLE ties (id TEXT PRIMARY KEY, character TEXT, name TEXT, value TEXT);" +
                        "INSERT INTO _meta (key, value) VALUES ('version', @version);" +
                        "INSERT INTO characters (id, race, level, name, account, monarch, patron, rank) VALUES ('c1', @race, @level, @name, 'acc1', '', '', 2);";
                    // The version is stored as the text "2" in the _meta table.
                    cmd.Parameters.AddWithValue("@version", "2");
                    cmd.Parameters.AddWithValue("@race", "Sho");
                    cmd.Parameters.AddWithValue("@level", 33);
                    cmd.Parameters.AddWithValue("@name", "Carol");
                    cmd.ExecuteNonQuery();
                }
                g.filter.raiseLogin();
                g.filter.raiseLoginComplete();
                Assert.Contains(PREFIX + "Updated database schema from v2 to v5", g.chat);
                // A character stored in the old schema still appears in the combo as "name
                // [account]" after migration, with its level and race intact.
                g.select("choCharacter", "Carol [acc1]");
                Assert.Equal("33", g.text("txtLevel"));
                Assert.Equal("Sho", g.text("txtRace"));
                // No stipend was recorded for the migrated character, so it reads (unknown).
                Assert.Equal("(unknown)", g.text("txtLastStipend"));
            }
        }

        [Fact]
        public void loginCompleteListsCharactersAndThisAccount()
        {
            using (Game g = new Game())
            {
                g.login();
                Assert.Equal(new[] { "<none>", "Alice [acc1]", "Bob [acc1]" }, g.control<ICombo>("choCharacter").Text);
                // The second character never logged in, so its level shows as 0 while the
                // logged-in one shows the filter's 50.
                Assert.Equal(new[] { "Alice | 50", "Bob | 0" }, g.rows("lstAccountChars"));
                // The first cell of the logged-in character's row starts red; the chat test shows
                // it turns gold once a stipend is seen.
                Assert.Equal(Color.Red, g.control<IList>("lstAccountChars")[0][0].Color);

                g.plugin.stop();
                // Logs in on a second account whose only character is new.
                g.filter.AccountName = "acc2";
                g.filter.Name = "Dora";
                g.filter.Characters.Clear();
                g.filter.Characters.Add(new AccountCharInfo("Dora"));
                g.login();
                // Characters of the first account stay in the combo because they come from the
                // database, not the current account.
                Assert.Equal(new[] { "<none>", "Alice [acc1]", "Bob [acc1]", "Dora [acc2]" }, g.control<ICombo>("choCharacter").Text);
                // The account list shows only the current account's characters; the level 50
                // carried over in the filter.
                Assert.Equal(new[] { "Dora | 50" }, g.rows("lstAccountChars"));
            }
        }

        [Fact]
        public void jumpToMeDetectsThenShowsTheCharacter()
        {
            using (Game g = new Game())
            {
                g.filter.Race = "Aluvian";
                g.filter.Rank = 5;
                g.filter.Monarch = new AllegianceInfoWrapper("Mona", 9);
                g.filter.Patron = new AllegianceInfoWrapper("Pat", 6);
                g.filter.Vassals.Add(new AllegianceInfoWrapper("Eve", 1));
                g.filter.Vassals.Add(new AllegianceInfoWrapper("Frank", 5));
                g.filter.Vassals.Add(new AllegianceInfoWrapper("Gus", 6));
                // These property values show up as the counts in the augmentation rows asserted
                // below.
                g.filter.properties[238] = 2;
                g.filter.properties[232] = 1;
                g.filter.properties[244] = 1;
                g.filter.spells.Add(2041);
                // An inventory item whose text carries tie lines; detection fills the primary tie
                // and lifestone boxes from it.
                g.core.WorldFilter.inventory.Add(new WorldObject("Made by Alice\nPrimary: Holtburg\n@ls: Cragstone"));
                g.login();
                g.control<Button>("btnJumpToMe").click();

                Assert.Equal("Alice", g.text("txtCharacter"));
                Assert.Equal("Aluvian", g.text("txtRace"));
                Assert.Equal("50", g.text("txtLevel"));
                Assert.Equal("5", g.text("txtRank"));
                Assert.Equal("(unknown)", g.text("txtLastRare"));
                Assert.Equal("Mona", g.text("txtMonarch"));
                Assert.Equal("Pat", g.text("txtPatron"));
                // Of the three vassals, the expected text lists only the first two, so a change in
                // which vassals are shown breaks this assert.
                Assert.Equal("Eve, Frank", g.text("txtVassals"));
                List<String> augs = g.rows("lstAugmentations");
                // Rows read "name have/max"; an unfinished count such as 2/5 is red and a full one
                // such as 1/1 is gold.
                Assert.Equal("+20% spell duration 2/5", augs[0]);
                Assert.Equal(Color.Red, g.control<IList>("lstAugmentations")[0][0].Color);
                Assert.Equal("Spells not lost on death 1/1", augs[2]);
                Assert.Equal(Color.Gold, g.control<IList>("lstAugmentations")[2][0].Color);
                Assert.Equal("Resistance Bonus Fire 1/2", augs[5]);
                Assert.Equal("Holtburg", g.text("PrimaryPortal"));
                Assert.Equal("Cragstone", g.text("Lifestone"));
                Assert.True(g.isChecked("Aerlinthe"));
                Assert.False(g.isChecked("Bur"));

                // Switching characters replaces the detected values: the second character has no
                // stored tie or recall.
                g.select("choCharacter", "Bob [acc1]");
                Assert.Equal("Bob", g.text("txtCharacter"));
                Assert.Equal("", g.text("PrimaryPortal"));
                Assert.False(g.isChecked("Aerlinthe"));
            }
        }

        [Fact]
        public void reloadAllReadsSettingsAndDetectsAgain()
        {
            using (Game g = new Game())
            {
                g.login();
                g.control<Button>("btnJumpToMe").click();
                // Between detection and reload the settings, level and spellbook all change, so
                // each assert shows one of them was read again.
                writeSettings(g, "<ties><string>Arwic</string></ties>");
                g.filter.Level = 51;
                g.filter.spells.Add(2931);
                g.control<Button>("btnReloadAll").click();
                Assert.Equal(new[] { "", "Arwic" }, g.control<ICombo>("choPrimary").Text);
                Assert.Equal("Alice", g.text("txtCharacter"));
                Assert.Equal("51", g.text("txtLevel"));
                Assert.True(g.isChecked("AphusLassel"));
            }
        }

        [Fact]
        public void typedAndPresetTiesAreSavedForTheSelectedCharacter()
        {
            using (Game g = new Game())
            {
                g.start();
                writeSettings(g, "<ties><string>Arwic</string></ties>");
                g.filter.raiseLogin();
                g.filter.raiseLoginComplete();
                g.select("choCharacter", "Bob [acc1]");
                // Typing fires End, which stores the tie for the character chosen in the combo,
                // not the logged-in one.
                g.control<TextBox>("PrimaryPortal").type("Yaraq");
                // Choosing a preset copies it into the matching text box and stores it.
                g.select("choSecondary", "Arwic");
                Assert.Equal("Arwic", g.text("SecondaryPortal"));
                // A second typed value replaces the first stored one.
                g.control<TextBox>("PrimaryPortal").type("Shoushi");

                g.relogin();
                g.select("choCharacter", "Bob [acc1]");
                Assert.Equal("Shoushi", g.text("PrimaryPortal"));
                Assert.Equal("Arwic", g.text("SecondaryPortal"));
                g.select("choCharacter", "Alice [acc1]");
                // Ties belong to one character, so the other character's box stays empty.
                Assert.Equal("", g.text("SecondaryPortal"));
            }
        }

        [Fact]
        public void recallAndQuestBoxesAreSaved()
        {
            using (Game g = new Game())
            {
                g.login();
                g.select("choCharacter", "Bob [acc1]");
                g.control<CheckBox>("Bur").check(true);
                g.control<CheckBox>("LuminanceFlag").check(true);
                g.control<CheckBox>("Ralirea").check(true);
                // Checking and then unchecking leaves the saved value false, and a box never
                // touched also reads false after relogin.
                g.control<CheckBox>("Ralirea").check(false);

                g.relogin();
                g.select("choCharacter", "Bob [acc1]");
                Assert.True(g.isChecked("Bur"));
                Assert.True(g.isChecked("LuminanceFlag"));
                Assert.False(g.isChecked("Ralirea"));
                Assert.False(g.isChecked("Sanctuary"));
            }
        }

        [Fact]
        public void pickedAugmentationWritesHelpToTheChosenWindow()
        {
            using (Game g = new Game())
            {
                // The property is set before start so the first detection already sees it.
                g.filter.properties[218] = 1;
                g.start();
                // With OutputTo set to 2, the assert below expects help lines at chat target 3.
                writeSettings(g, "<OutputTo>2</OutputTo>");
                g.filter.raiseLogin();
                g.filter.raiseLoginComplete();
                g.control<Button>("btnJumpToMe").click();
                List<String> augs = g.rows("lstAugmentations");
                ListBox list = g.control<ListBox>("lstAugmentations");
                // Rows are picked by their text; each pick writes one help line, so the three
                // lines are the last three in chat, in pick order.
                list.pick(augs.IndexOf("+5% experience bonus 0/1"));
                list.pick(augs.IndexOf("Resistance Bonus 0/2"));
                list.pick(augs.IndexOf("Innate Strength 1/0"));

                List<ChatLine> lines = g.host.Actions.chat;
                Assert.Equal(PREFIX + "+5% experience bonus: " + AugmentationInfo.getHelpText("+5% experience bonus"), lines[lines.Count - 3].text);
                Assert.Equal(3, lines[lines.Count - 3].target);
                // The row named "Resistance Bonus" takes its help text from the key "Resistances",
                // and a row with no entry gets the no-info message.
                Assert.Equal(PREFIX + "Resistances: " + AugmentationInfo.getHelpText("Resistances"), lines[lines.Count - 2].text);
                Assert.Equal(PREFIX + "Innate Strength: No Info available at this time", lines[lines.Count - 1].text);
            }
        }

        [Fact]
        public void tieSearchListsMatchesOfAllCharacters()
        {
            using (Game g = new Game())
            {
                // Detection reads this item and gives the logged-in character a primary tie of
                // Holtburg.
                g.core.WorldFilter.inventory.Add(new WorldObject("Primary: Holtburg"));
                g.login();
                g.control<Button>("btnJumpToMe").click();
                g.select("choCharacter", "Bob [acc1]");
                g.control<TextBox>("Lifestone").type("Holtburg Outskirts");
                g.control<TextBox>("edtAccountNickname").type("Mains");

                // Typing runs the search; matching ignores case and looks anywhere in the tie
                // name, so "HOLT" finds both ties, each row as tie | character | account nickname.
                g.control<TextBox>("edtSearchPortal").type("HOLT");
                Assert.Equal(new[] { "Holtburg | Alice | Mains", "Holtburg Outskirts | Bob | Mains" }, g.rows("lstSearchPortal"));
                // Setting Text directly fires no End event, so the button has to run the search.
                g.control<TextBox>("edtSearchPortal").Text = "outskirts";
                g.control<Button>("btnSearchPortal").click();
                Assert.Equal(new[] { "Holtburg Outskirts | Bob | Mains" }, g.rows("lstSearchPortal"));

                g.control<TextBox>("edtSearchPortal").type("Qalaba'r");
                // A search with no match, or an empty one, shows no rows and reports in chat.
                Assert.Equal(PREFIX + "No tie to Qalaba'r found.", g.chat[g.chat.Count - 1]);
                g.control<TextBox>("edtSearchPortal").type("");
                Assert.Equal(PREFIX + "Please type in the name of a tie you are looking for.", g.chat[g.chat.Count - 1]);
            }
        }

        [Fact]
        public void accountNicknameShowsAfterReload()
        {
            using (Game g = new Game())
            {
                g.login();
                g.control<TextBox>("edtAccountNickname").type("Mains");
                g.control<Button>("btnReloadAll").click();
                // After reload the nickname replaces the account id in every combo entry and fills
                // the nickname box.
                Assert.Equal(new[] { "<none>", "Alice [Mains]", "Bob [Mains]" }, g.control<ICombo>("choCharacter").Text);
                Assert.Equal("Mains", g.text("edtAccountNickname"));
            }
        }

        [Fact]
        public void learnedRecallNewAugmentationAndLevelUpArePickedUp()
        {
            using (Game g = new Game())
            {
                g.login();
                g.control<Button>("btnJumpToMe").click();
                Assert.False(g.isChecked("Aerlinthe"));

                g.filter.spells.Add(2041);
                // A spellbook change makes the plugin detect recalls again and report the newly
                // found ones in chat.
                g.filter.raiseSpellbookChange();
                Assert.True(g.isChecked("Aerlinthe"));
                Assert.Contains(PREFIX + "Detected recalls: Aerlinthe", g.chat);

                g.filter.properties[234] = 1;
                // An augmentation change re-reads the counts, so the row moves from 0/1 to 1/1.
                g.filter.raiseChangePlayer(PlayerModifyEventType.Augmentation);
                Assert.Contains("+5% experience bonus 1/1", g.rows("lstAugmentations"));

                g.filter.Level = 51;
                // The experience event stores the new level; after relogin, detection for the same
                // character shows 51.
                g.filter.raiseChangeExperience();
                g.relogin();
                g.control<Button>("btnJumpToMe").click();
                Assert.Equal("51", g.text("txtLevel"));
            }
        }

        [Fact]
        public void chatSetsRareStipendAndColosseumFlags()
        {
            using (Game g = new Game())
            {
                g.login();
                g.control<Button>("btnJumpToMe").click();
                // A name that merely begins with the character's name must not count as that
                // character's rare.
                g.core.raiseChatBoxMessage("Alicemae has discovered the Ring of Frost!");
                Assert.Equal("(unknown)", g.text("txtLastRare"));
                g.core.raiseChatBoxMessage("Alice has discovered the Ring of Frost!");
                // A rare seen just now reads as 1 minute ago, not 0, and turns the second cell of
                // the character's row gold.
                Assert.Equal("1 minute ago", g.text("txtLastRare"));
                Assert.Equal(Color.Gold, g.control<IList>("lstAccountChars")[0][1].Color);

                g.core.raiseChatBoxMessage("Monroe gives you Stipend.");
                Assert.Equal("1 minute ago", g.text("txtLastStipend"));
                Assert.Equal(Color.Gold, g.control<IList>("lstAccountChars")[0][0].Color);

                // One coin message sets all four flags checked below.
                g.core.raiseChatBoxMessage("Master Arbitrator gives you 5 Colosseum Coins.");
                foreach (String flag in new[] { "StoneFistsFlag", "AzaxisFlag", "KillagurgFlag", "DemonSwarmMatronFlag" })
                {
                    Assert.True(g.isChecked(flag), flag);
                }
            }
        }

        [Fact]
        public void fnAugsIsEatenAndDetects()
        {
            using (Game g = new Game())
            {
                g.login();
                g.control<Button>("btnJumpToMe").click();
                g.filter.properties[236] = 1;
                // "/fn aug" is neither eaten nor acted on, so the new property value stays unseen
                // until "/fn augs" is typed.
                Assert.False(g.core.raiseCommandLineText("/fn aug"));
                Assert.Contains("+5% chance of imbue 0/1", g.rows("lstAugmentations"));
                Assert.True(g.core.raiseCommandLineText("/fn augs"));
                Assert.Contains("+5% chance of imbue 1/1", g.rows("lstAugmentations"));
            }
        }

        [Fact]
        public void logoffSavesSortedPresetsAndTheCharacter()
        {
            using (Game g = new Game())
            {
                g.start();
                // Logoff writes the ties back sorted and deduplicated, and stores the level
                // changed just before it.
                writeSettings(g, "<ties><string>b</string><string>a</string><string>b</string></ties>");
                g.filter.raiseLogin();
                g.filter.raiseLoginComplete();
                g.filter.Level = 60;
                g.filter.raiseLogoff();
                // load takes the settings file and the error log path.
                PluginSettings saved = PluginSettings.load(g.settingsFolder + @"\settings.xml", g.settingsFolder + @"\errorlog.txt");
                Assert.Equal(new[] { "a", "b" }, saved.ties);

                g.relogin();
                g.control<Button>("btnJumpToMe").click();
                Assert.Equal("60", g.text("txtLevel"));
            }
        }

        [Fact]
        public void databaseThatCannotBeOpenedIsLoggedAndReported()
        {
            using (Game g = new Game())
            {
                g.start();
                // A link into a folder that does not exist gives SQLite a path it cannot open.
                File.CreateSymbolicLink(g.settingsFolder + @"\Frostfell.sqlite", Path.Combine(g.root, "gone", "Frostfell.sqlite"));
                g.filter.raiseLogin();
                g.filter.raiseLoginComplete();
                // The open error is shown in chat, the last chat line asks to try again, and the
                // error text is also written to the error log.
                Assert.Contains(PREFIX + "Failed to open database: unable to open database file", g.chat);
                Assert.Equal(PREFIX + "Unable to load data. Please try again.", g.chat[g.chat.Count - 1]);
                Assert.Contains("unable to open database file", File.ReadAllText(g.settingsFolder + @"\errorlog.txt"));
            }
        }
    }
}
