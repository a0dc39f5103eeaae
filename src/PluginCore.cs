/*
 * Keeps per-character notes for a Decal plugin in one SQLite file per server, stored under the
 * user's Personal folder, and shows them in a tabbed view. The notes cover level, rank,
 * allegiance, augmentations, recall spells, quest flags and portal ties. Startup binds the view's
 * controls and hooks the character, chat and command events. Login loads settings and creates or
 * upgrades the schema, and LoginComplete loads every account and character into memory. Control
 * edits, game events and chat lines then run the detect and save methods, which write through the
 * one shared dbConnection. Each write clears the character's cached detail and, where relevant,
 * redraws the view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.IO;

using Decal.Adapter;
using Decal.Adapter.Wrappers;

using MyClasses.MetaViewWrappers;

namespace SelveRio
{
    /// <summary>
    /// Decal shows the plugin under the friendly name in the attribute. PluginBase supplies the
    /// Core and Host objects that every handler below uses to reach the character, world, chat and
    /// view.
    /// </summary>
    [FriendlyName("Calvator's Notes")]
    public class PluginCore : PluginBase
    {
        /// <summary>
        /// The prefix ends in a space, and Core_CommandLineText compares whole lines with Equals.
        /// So the augmentation command must be typed exactly as "/fn augs", with no extra spaces or
        /// arguments.
        /// </summary>
        private String COMMAND_PREFIX = "/fn ";
        private String CMD_AUGS = "augs";

        /// <summary>
        /// This is the schema version that updateTables brings a database file up to. Raising it
        /// only works if updateTables gains a matching "from &lt; N" block that ends by writing N
        /// into _meta.
        /// </summary>
        private int DB_VERSION = 5;
        /// <summary>
        /// Paths are joined by hand with this separator in settingsFolder, settingsFile,
        /// errorLogFile and getDatabaseFileName.
        /// </summary>
        private String DIR_SEP = @"\";
        /// <summary>
        /// The same value names the settings subfolder and forms the "[...]" prefix on every chat
        /// line written by WriteToChat.
        /// </summary>
        private String PLUGIN = "SelveRio";
        private String FILENAME_ERRORLOG = "errorlog.txt";
        private String FILENAME_SETTINGS = "settings.xml";

        // GUI
        private static MyClasses.MetaViewWrappers.IView View;
        /// <summary>
        /// These static control fields are assigned by ViewInit and set back to null by
        /// ViewDestroy. Any handler that runs outside that window would dereference null.
        /// </summary>
        private static ICombo choCharacter;
        private static IButton btnJumpToMe;
        private static IButton btnReloadAll;
        private static IStaticText lblCharacter;
        private static IStaticText lblRace;
        private static IStaticText lblLevel;
        private static IStaticText lblRank;
        private static IStaticText lblLastRare;
        private static IStaticText lblLastStipend;
        private static IStaticText lblMonarch;
        private static IStaticText lblPatron;
        private static IStaticText lblVassals;
        private static IStaticText txtCharacter;
        private static IStaticText txtRace;
        private static IStaticText txtLevel;
        private static IStaticText txtRank;
        private static IStaticText txtLastRare;
        private static IStaticText txtLastStipend;
        private static IStaticText txtMonarch;
        private static IStaticText txtPatron;
        private static IStaticText txtVassals;
        private static IStaticText lblPrimary;
        private static ITextBox PrimaryPortal;
        private static ICombo choPrimary;
        private static IStaticText lblSecondary;
        private static ITextBox SecondaryPortal;
        private static ICombo choSecondary;
        private static IStaticText lblLifestoneTie;
        private static ITextBox LifestoneTie;
        private static ICombo choLsTie;
        private static IStaticText lblLifestone;
        private static ITextBox Lifestone;
        private static ICombo choLs;
        private static ICheckBox Aerlinthe;
        private static ICheckBox AphusLassel;
        private static ICheckBox Bur;
        private static ICheckBox CandethKeep;
        private static ICheckBox Colosseum;
        private static ICheckBox FacilityHub;
        private static ICheckBox GlendenWood;
        private static ICheckBox GearKnightCamp;
        private static ICheckBox MhoireForge;
        private static ICheckBox MountLethe;
        private static ICheckBox Neftet;
        private static ICheckBox OlthoiNorth;
        private static ICheckBox Sanctuary;
        private static ICheckBox SingularityCaul;
        private static ICheckBox Ulgrim;
        private static ICheckBox LuminanceFlag;
        private static ICheckBox JoinedSociety;
        private static ICheckBox BurFlag;
        private static ICheckBox SavingAsheron;
        private static ICheckBox DarkIsleFlag;
        private static ICheckBox VissidalFlag;
        private static ICheckBox StoneFistsFlag;
        private static ICheckBox AzaxisFlag;
        private static ICheckBox KillagurgFlag;
        private static ICheckBox DemonSwarmMatronFlag;
        private static ICheckBox Ralirea;
        private static ICheckBox ChasingOswald;
        private static IList lstAugmentations;
        private static INotebook nbkChar;
        private static IStaticText lblSearchPortal;
        private static ITextBox edtSearchPortal;
        private static IButton btnSearchPortal;
        private static IList lstSearchPortal;
        private static IList lstAccountChars;
        private static IStaticText lblAccountName;
        private static IStaticText txtAccountName;
        private static IStaticText lblAccountNickname;
        private static ITextBox edtAccountNickname;
        private static IStaticText AboutText1;
        private static IStaticText UseAtOwnRisk;
        private static INotebook nbkMain;

        // Database Connection
        Dictionary<String, Account> accounts;
        /// <summary>
        /// The characters map is keyed by character name, as the lookups by
        /// Core.CharacterFilter.Name show. SortedDictionary enumerates in key order, so the
        /// dropdown and the account list show characters alphabetically. The accounts map above it
        /// is keyed by account name. Both stay null until loadBaseData runs at LoginComplete.
        /// </summary>
        SortedDictionary<String, Character> characters;
        /// <summary>
        /// This is the single connection shared by all database code. Null means it is not open;
        /// establishDatabaseConnection opens it lazily and destroyDatabaseConnection resets it to
        /// null.
        /// </summary>
        SQLiteConnection dbConnection;

        /// <summary>
        /// The settings stay null until loadSettings runs at login. WriteToChat, Debug and
        /// Core_CommandLineText each check for null, so they still work before that.
        /// </summary>
        public PluginSettings pluginSettings;

        // Logic variables
        private int MessageColor = 5;
        /// <summary>
        /// Group "who" takes everything before " has discovered the ", and "what" takes the text up
        /// to the final "!". For "X has discovered the Y!", who is "X" and what is "Y". The pattern
        /// is anchored only at the start.
        /// </summary>
        private Regex rareRegex = new Regex(@"^(?<who>.*) has discovered the (?<what>[^>]+)!", RegexOptions.Compiled);
        /// <summary>
        /// Matching ignores case and the pattern is not anchored, so "primary" anywhere in a line
        /// counts. For "Primary Portal: Town", the optional word, colon and spaces are consumed and
        /// "to" is "Town".
        /// </summary>
        private Regex primaryRE = new Regex(@"primary\s?(portal|recall|tie)?\s?:?\s?(?<to>.*)", RegexOptions.IgnoreCase);
        private Regex secondaryRE = new Regex(@"secondary\s?(portal|recall|tie)?\s?:?\s?(?<to>.*)", RegexOptions.IgnoreCase);
        private Regex lifestoneRE = new Regex(@"[@](lifestone|ls)\s?:?\s?(?<to>.*)", RegexOptions.IgnoreCase);
        private Regex lifestoneTieRE = new Regex(@"(lifestone|ls)\s?(recall|tie)?\s?:?\s?(?<to>.*)", RegexOptions.IgnoreCase);
        /// <summary>
        /// One display row in lstAugmentations, holding a label, the current count and the maximum.
        /// renderAugs gives a max of 0 to augmentations that are not in its fixed table.
        /// </summary>
        internal class AugRow
        {
            public string name;
            public int cur;
            public int max;
            public AugRow(string n, int c, int m)
            {
                name = n;
                cur = c;
                max = m;
            }
        }

 
        // Hack job to still-useable to a degree commands.
        [DllImport("decal.dll")]
        public static extern int DispatchOnChatCommand(String c);

        #region Helpers
        /// <summary>
        /// The path is recomputed on every access from the Personal special folder, then "Decal
        /// Plugins", then PLUGIN. The settings file, the error log and each server's database all
        /// live in this folder.
        /// </summary>
        public string settingsFolder
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + DIR_SEP +
                       "Decal Plugins" + DIR_SEP + PLUGIN;
            }
        }

        public string settingsFile
        {
            get
            {
                return settingsFolder + DIR_SEP + FILENAME_SETTINGS;
            }
        }

        public string errorLogFile
        {
            get
            {
                return settingsFolder + DIR_SEP + FILENAME_ERRORLOG;
            }
        }
        #endregion

        /// <summary>
        /// ViewInit must run before ViewPostInit, because the handlers attach to the controls it
        /// fetches. An exception from any step is logged as fatal, and the steps after it are
        /// skipped. In that case initPath never runs, and event hooks after the failing step are
        /// missing.
        /// </summary>
        protected override void Startup()
		{
            try
            {
                ViewInit();
                ViewPostInit();
                initCharStats();
                initWorldFilter();
                initChatEvents();
                initPath();

            }
            catch (Exception ex) { ZenviroTools.Logger.fatal(errorLogFile, ex); }
		}

		/// <summary>
		/// The view and the connection are torn down inside the try. Event unhooking sits in
		/// finally, so it still happens if disposing the view or closing the database throws.
		/// </summary>
		protected override void Shutdown()
		{
			try
			{
                ViewDestroy();
                if (null != dbConnection) { dbConnection.Close(); dbConnection.Dispose(); dbConnection = null; }
			}
            catch (Exception ex) { ZenviroTools.Logger.error(errorLogFile, ex); }
            finally {
                destroyChatEvents();
                destroyCharStats();
                destroyWorldFilter();
            }
		}

        /// <summary>
        /// The folder is created only when it is missing. A creation failure is logged to a fixed
        /// path, because errorLogFile lies inside the folder that could not be made.
        /// </summary>
        protected void initPath()
        {
            if (Directory.Exists(settingsFolder)) { return; }

            try
            {
                Directory.CreateDirectory(settingsFolder);
            }
            catch (Exception e)
            {
                ZenviroTools.Logger.fatal("c:\\SelveRio-errorlog.txt", e);
            }

        }

        #region View
        /// <summary>
        /// Loads the view from the embedded XML resource and casts each named control to its
        /// interface. Each string key must match a control name in that XML, and each cast must
        /// match the control's type, or the cast throws during Startup.
        /// </summary>
        private void ViewInit()
        {
            View = ViewSystemSelector.CreateViewResource(Host, "SelveRio.ViewXML.mainView.xml");
            choCharacter = (ICombo)View["choCharacter"];
            btnJumpToMe = (IButton)View["btnJumpToMe"];
            btnReloadAll = (IButton)View["btnReloadAll"];
            lblCharacter = (IStaticText)View["lblCharacter"];
            lblRace = (IStaticText)View["lblRace"];
            lblLevel = (IStaticText)View["lblLevel"];
            lblRank = (IStaticText)View["lblRank"];
            lblLastRare = (IStaticText)View["lblLastRare"];
            lblLastStipend = (IStaticText)View["lblLastStipend"];
            lblMonarch = (IStaticText)View["lblMonarch"];
            lblPatron = (IStaticText)View["lblPatron"];
            lblVassals = (IStaticText)View["lblVassals"];
            txtCharacter = (IStaticText)View["txtCharacter"];
            txtRace = (IStaticText)View["txtRace"];
            txtLevel = (IStaticText)View["txtLevel"];
            txtRank = (IStaticText)View["txtRank"];
            txtLastRare = (IStaticText)View["txtLastRare"];
            txtLastStipend = (IStaticText)View["txtLastStipend"];
            txtMonarch = (IStaticText)View["txtMonarch"];
            txtPatron = (IStaticText)View["txtPatron"];
            txtVassals = (IStaticText)View["txtVassals"];
            lblPrimary = (IStaticText)View["lblPrimary"];
            PrimaryPortal = (ITextBox)View["PrimaryPortal"];
            choPrimary = (ICombo)View["choPrimary"];
            lblSecondary = (IStaticText)View["lblSecondary"];
            SecondaryPortal = (ITextBox)View["SecondaryPortal"];
            choSecondary = (ICombo)View["choSecondary"];
            lblLifestoneTie = (IStaticText)View["lblLifestoneTie"];
            LifestoneTie = (ITextBox)View["LifestoneTie"];
            choLsTie = (ICombo)View["choLsTie"];
            lblLifestone = (IStaticText)View["lblLifestone"];
            Lifestone = (ITextBox)View["Lifestone"];
            choLs = (ICombo)View["choLs"];
            Aerlinthe = (ICheckBox)View["Aerlinthe"];
            AphusLassel = (ICheckBox)View["AphusLassel"];
            Bur = (ICheckBox)View["Bur"];
            CandethKeep = (ICheckBox)View["CandethKeep"];
            Colosseum = (ICheckBox)View["Colosseum"];
            FacilityHub = (ICheckBox)View["FacilityHub"];
            GlendenWood = (ICheckBox)View["GlendenWood"];
            GearKnightCamp = (ICheckBox)View["GearKnightCamp"];
            MhoireForge = (ICheckBox)View["MhoireForge"];
            MountLethe = (ICheckBox)View["MountLethe"];
            Neftet = (ICheckBox)View["Neftet"];
            OlthoiNorth = (ICheckBox)View["OlthoiNorth"];
            Sanctuary = (ICheckBox)View["Sanctuary"];
            SingularityCaul = (ICheckBox)View["SingularityCaul"];
            Ulgrim = (ICheckBox)View["Ulgrim"];
            LuminanceFlag = (ICheckBox)View["LuminanceFlag"];
            JoinedSociety = (ICheckBox)View["JoinedSociety"];
            BurFlag = (ICheckBox)View["BurFlag"];
            SavingAsheron = (ICheckBox)View["SavingAsheron"];
            DarkIsleFlag = (ICheckBox)View["DarkIsleFlag"];
            VissidalFlag = (ICheckBox)View["VissidalFlag"];
            StoneFistsFlag = (ICheckBox)View["StoneFistsFlag"];
            AzaxisFlag = (ICheckBox)View["AzaxisFlag"];
            KillagurgFlag = (ICheckBox)View["KillagurgFlag"];
            DemonSwarmMatronFlag = (ICheckBox)View["DemonSwarmMatronFlag"];
            Ralirea = (ICheckBox)View["Ralirea"];
            ChasingOswald = (ICheckBox)View["ChasingOswald"];
            lstAugmentations = (IList)View["lstAugmentations"];
            nbkChar = (INotebook)View["nbkChar"];
            lblSearchPortal = (IStaticText)View["lblSearchPortal"];
            edtSearchPortal = (ITextBox)View["edtSearchPortal"];
            btnSearchPortal = (IButton)View["btnSearchPortal"];
            lstSearchPortal = (IList)View["lstSearchPortal"];
            lstAccountChars = (IList)View["lstAccountChars"];
            lblAccountName = (IStaticText)View["lblAccountName"];
            txtAccountName = (IStaticText)View["txtAccountName"];
            lblAccountNickname = (IStaticText)View["lblAccountNickname"];
            edtAccountNickname = (ITextBox)View["edtAccountNickname"];
            AboutText1 = (IStaticText)View["AboutText1"];
            UseAtOwnRisk = (IStaticText)View["UseAtOwnRisk"];
            nbkMain = (INotebook)View["nbkMain"];
        }

        /// <summary>
        /// Every static control reference is cleared first and the view is disposed last. After
        /// this call, any control event that still fires would meet null fields.
        /// </summary>
        private void ViewDestroy()
        {
            choCharacter = null;
            btnJumpToMe = null;
            btnReloadAll = null;
            lblCharacter = null;
            lblRace = null;
            lblLevel = null;
            lblRank = null;
            lblLastRare = null;
            lblLastStipend = null;
            lblMonarch = null;
            lblPatron = null;
            lblVassals = null;
            txtCharacter = null;
            txtRace = null;
            txtLevel = null;
            txtRank = null;
            txtLastRare = null;
            txtLastStipend = null;
            txtMonarch = null;
            txtPatron = null;
            txtVassals = null;
            lblPrimary = null;
            PrimaryPortal = null;
            choPrimary = null;
            lblSecondary = null;
            SecondaryPortal = null;
            choSecondary = null;
            lblLifestoneTie = null;
            LifestoneTie = null;
            choLsTie = null;
            lblLifestone = null;
            Lifestone = null;
            choLs = null;
            Aerlinthe = null;
            AphusLassel = null;
            Bur = null;
            CandethKeep = null;
            Colosseum = null;
            FacilityHub = null;
            GlendenWood = null;
            GearKnightCamp = null;
            MhoireForge = null;
            MountLethe = null;
            Neftet = null;
            OlthoiNorth = null;
            Sanctuary = null;
            SingularityCaul = null;
            Ulgrim = null;
            LuminanceFlag = null;
            JoinedSociety = null;
            BurFlag = null;
            SavingAsheron = null;
            DarkIsleFlag = null;
            VissidalFlag = null;
            StoneFistsFlag = null;
            AzaxisFlag = null;
            KillagurgFlag = null;
            DemonSwarmMatronFlag = null;
            Ralirea = null;
            ChasingOswald = null;
            lstAugmentations = null;
            nbkChar = null;
            lblSearchPortal = null;
            edtSearchPortal = null;
            btnSearchPortal = null;
            lstSearchPortal = null;
            lstAccountChars = null;
            lblAccountName = null;
            txtAccountName = null;
            lblAccountNickname = null;
            edtAccountNickname = null;
            AboutText1 = null;
            UseAtOwnRisk = null;
            nbkMain = null;
            View.Dispose();
        }

        /// <summary>
        /// Wires control events to their handlers. The four tie edit boxes share EditTie_End, which
        /// uses the control's Name as the tie key. Likewise, each recall and quest check box's Name
        /// becomes its database key. Renaming a control in the XML therefore changes what is
        /// stored.
        /// </summary>
        private void ViewPostInit()
        {
            // The account name is shown once at startup from CharacterFilter. It is not refreshed
            // later in this class.
            txtAccountName.Text = Core.CharacterFilter.AccountName;
            edtAccountNickname.End += new EventHandler<MVTextBoxEndEventArgs>(edtAccountNickname_End);
            PrimaryPortal.End += new EventHandler<MVTextBoxEndEventArgs>(EditTie_End);
            SecondaryPortal.End += new EventHandler<MVTextBoxEndEventArgs>(EditTie_End);
            Lifestone.End += new EventHandler<MVTextBoxEndEventArgs>(EditTie_End);
            LifestoneTie.End += new EventHandler<MVTextBoxEndEventArgs>(EditTie_End);
            choPrimary.Change += new EventHandler<MVIndexChangeEventArgs>(choPrimary_Change);
            choSecondary.Change += new EventHandler<MVIndexChangeEventArgs>(choSecondary_Change);
            choLs.Change += new EventHandler<MVIndexChangeEventArgs>(choLs_Change);
            choLsTie.Change += new EventHandler<MVIndexChangeEventArgs>(choLsTie_Change);
            edtSearchPortal.End += new EventHandler<MVTextBoxEndEventArgs>(edtSearchPortal_End);
            btnSearchPortal.Hit += new EventHandler(btnSearchPortal_Hit);
            foreach (ICheckBox cBox in RecallChecks)
            {
                cBox.Change += new EventHandler<MVCheckBoxChangeEventArgs>(recall_Change);
            }
            foreach (ICheckBox cBox in QuestChecks)
            {
                cBox.Change += new EventHandler<MVCheckBoxChangeEventArgs>(quest_Change);
            }
            choCharacter.Change += new EventHandler<MVIndexChangeEventArgs>(choCharacter_Change);
            btnReloadAll.Hit += new EventHandler(btnReloadAll_Hit);
            btnJumpToMe.Hit += new EventHandler(btnJumpToMe_Hit);
            lstAugmentations.Selected += new EventHandler<MVListSelectEventArgs>(lstAugmentations_Selected);
        }

        /// <summary>
        /// Turns a clicked row's label back into the name that AugmentationInfo knows. For "+20%
        /// spell duration 3/5", the pattern strips " 3/5" and leaves "+20% spell duration". Any
        /// label starting with "Resistance " maps to the combined key "Resistances".
        /// </summary>
        private void lstAugmentations_Selected(object sender, MVListSelectEventArgs e)
        {
            string augName = lstAugmentations[e.Row][0][0].ToString();
            if (augName.StartsWith("Resistance ")) { augName = "Resistances"; }
            else { augName = new Regex(@" \d/.*").Replace(augName, ""); }

            // An empty or null help text produces the "No Info" line in chat instead of the help
            // text.
            string help = AugmentationInfo.getHelpText(augName);
            if (String.IsNullOrEmpty(help))
            {
                WriteToChat(String.Format("{0}: {1}", augName, "No Info available at this time"));
                return;
            }
            WriteToChat(String.Format("{0}: {1}", augName, help));
        }

        private void btnJumpToMe_Hit(object sender, EventArgs e)
        {
            for (int idx = 0; idx < choCharacter.Count; idx++)
            {
                Character c = (Character)choCharacter.Data[idx];
                if (null == c || !Core.CharacterFilter.Name.Equals(c.name)) { continue; }
                choCharacter.Selected = idx;
                choCharacter_Change(sender, null);
                return;
            }
        }

        /// <summary>
        /// Pressing Enter in the search box and clicking the search button both end in searchTie
        /// with the box's current text.
        /// </summary>
        private void edtSearchPortal_End(object sender, MVTextBoxEndEventArgs e)
        {
            searchTie(edtSearchPortal.Text);
        }

        private void btnSearchPortal_Hit(object sender, EventArgs e)
        {
            searchTie(edtSearchPortal.Text);
        }

        /// <summary>
        /// Checked maps to status 1 and unchecked to 0. The record belongs to the character
        /// selected in the dropdown, which need not be the one logged in.
        /// </summary>
        private void recall_Change(object sender, MVCheckBoxChangeEventArgs e)
        {
            ICheckBox cBox = (ICheckBox)sender;
            saveRecall(cBox.Name, cBox.Checked ? 1 : 0);
        }

        private void quest_Change(object sender, MVCheckBoxChangeEventArgs e)
        {
            ICheckBox cBox = (ICheckBox)sender;
            saveQuest(cBox.Name, cBox.Checked ? 1 : 0);
        }

        /// <summary>
        /// Also called by tieDropDownChange with null event args, which is fine because the args
        /// are never read.
        /// </summary>
        private void EditTie_End(object sender, MVTextBoxEndEventArgs e)
        {
            ITextBox edt = (ITextBox)sender;
            saveTie(edt.Name, edt.Text);
        }

        /// <summary>
        /// Each of the four tie dropdowns copies its chosen entry into its paired edit box and
        /// saves it, through tieDropDownChange.
        /// </summary>
        private void choPrimary_Change(object sender, MVIndexChangeEventArgs e)
        {
            tieDropDownChange(choPrimary, PrimaryPortal);
        }

        private void choSecondary_Change(object sender, MVIndexChangeEventArgs e)
        {
            tieDropDownChange(choSecondary, SecondaryPortal);
        }

        private void choLs_Change(object sender, MVIndexChangeEventArgs e)
        {
            tieDropDownChange(choLs, Lifestone);
        }

        private void choLsTie_Change(object sender, MVIndexChangeEventArgs e)
        {
            tieDropDownChange(choLsTie, LifestoneTie);
        }

        /// <summary>
        /// Requires the accounts map loaded at LoginComplete. addAccountCharactersIfMissing
        /// guarantees that it holds the current account. The alias is written straight to the
        /// database.
        /// </summary>
        private void edtAccountNickname_End(object sender, MVTextBoxEndEventArgs e)
        {
            if (!establishDatabaseConnection()) { return; }
            Account acc = accounts[Core.CharacterFilter.AccountName];
            acc.alias = edtAccountNickname.Text;
            acc.persist(dbConnection);
        }

        private void choCharacter_Change(object sender, MVIndexChangeEventArgs e)
        {
            if (isCurrentCharacterSelected() && establishDatabaseConnection())
            {
                Character c = getSelectedCharacter();
                Boolean detected = false;
                if (c.getAugmentations(dbConnection).Count < 1) { detectAugmentations(); detected = true; }
                if (c.getRecalls(dbConnection).Count < 1) { detectRecalls(); detected = true; }
                if (c.getTies(dbConnection).Count < 1) { detectTies(); detected = true; }
                if (detected) { c.resetAdvancedData(); }
            }
            renderCharacter(getSelectedCharacter());
        }

        /// <summary>
        /// The selection is checked before reloading, because loadBaseData rebuilds the dropdown.
        /// If the logged-in character was selected, all three detections run and the character is
        /// re-saved. It is then selected again through jumpToCharacter.
        /// </summary>
        private void btnReloadAll_Hit(object sender, EventArgs e)
        {
            Boolean currentSelected = isCurrentCharacterSelected();
            loadSettings();
            loadBaseData();
            if (currentSelected)
            {
                detectAugmentations();
                detectRecalls();
                detectTies();
                saveCharacter();
                Character c = getCurrentCharacter();
                c.resetAdvancedData();
                jumpToCharacter(c);
            }
        }

        private void populateCharacterDropdown()
        {
            choCharacter.Clear();
            choCharacter.Add("<none>");
            foreach (Character c in characters.Values)
            {
                choCharacter.Add(String.Format("{0} [{1}]", c.name, getAccountAlias(c.account)), c);
            }
        }

        /// <summary>
        /// Lists only the current account's characters. A name turns red when its last stipend is 6
        /// or more whole days old or unknown, and the level turns red when its last rare is 30 or
        /// more days old or unknown. Both are gold otherwise.
        /// </summary>
        private void populateAccountCharacterList()
        {
            lstAccountChars.Clear();
            foreach (Character c in characters.Values)
            {
                if (!Core.CharacterFilter.AccountName.Equals(c.account)) { continue; }
                IListRow row = lstAccountChars.AddRow();
                row[0][0] = c.name;
                row[1][0] = String.Format("{0}", c.level);
                row[0].Color = isXdaysAgo(c.lastStipend, 6) ? Color.Red : Color.Gold;
                row[1].Color = isXdaysAgo(c.lastRare, 30) ? Color.Red : Color.Gold;
            }
        }
        #endregion


        #region CharStats
        /// <summary>
        /// Subscribes six character events, and destroyCharStats removes the same six. Removing
        /// with a new delegate works because delegates compare equal by target and method.
        /// </summary>
        private void initCharStats()
        {
            Core.CharacterFilter.Login += new EventHandler<LoginEventArgs>(CharacterFilter_Login);
            Core.CharacterFilter.LoginComplete += new EventHandler(CharacterFilter_LoginComplete);
            Core.CharacterFilter.Logoff += new EventHandler<LogoffEventArgs>(CharacterFilter_Logoff);
            Core.CharacterFilter.ChangeExperience += new EventHandler<ChangeExperienceEventArgs>(CharacterFilter_ChangeExperience);
            Core.CharacterFilter.SpellbookChange += new EventHandler<SpellbookEventArgs>(CharacterFilter_SpellbookChange);
            Core.CharacterFilter.ChangePlayer += new EventHandler<ChangePlayerEventArgs>(CharacterFilter_ChangePlayer);
        }
        /// <summary>
        /// Settings load first, which fills the tie dropdowns. Then the per-server database is
        /// created or upgraded, before LoginComplete reads data from it.
        /// </summary>
        private void CharacterFilter_Login(object sender, LoginEventArgs e)
        {
            loadSettings();
            createDatabaseIfNotExists();
        }

        /// <summary>
        /// loadBaseData needs the account's character roster and the current character's stats,
        /// which are read here, once login has completed.
        /// </summary>
        private void CharacterFilter_LoginComplete(object sender, EventArgs e)
        {
            loadBaseData();
        }

        /// <summary>
        /// Settings are saved with duplicates removed, and then the logged-in character's current
        /// stats and allegiance are stored.
        /// </summary>
        private void CharacterFilter_Logoff(object sender, LogoffEventArgs e)
        {
            saveSettings();
            saveCharacter();
        }

        private void CharacterFilter_ActionComplete(object sender, EventArgs e)
        {
        }

        private void CharacterFilter_ChangeEnchantments(object sender, ChangeEnchantmentsEventArgs e)
        {
        }

        /// <summary>
        /// Saves only when the live level exceeds the stored one. Ordinary experience gains, with
        /// no level change, cause no database write.
        /// </summary>
        private void CharacterFilter_ChangeExperience(object sender, ChangeExperienceEventArgs e)
        {
            Character c = getCurrentCharacter();
            if (null != c && Core.CharacterFilter.Level > c.level) { saveCharacter(); }
        }

        private void CharacterFilter_ChangeFellowship(object sender, ChangeFellowshipEventArgs e)
        {
        }

        /// <summary>
        /// Only augmentation changes trigger a re-read. The true argument redraws the view when the
        /// logged-in character is shown.
        /// </summary>
        private void CharacterFilter_ChangePlayer(object sender, ChangePlayerEventArgs e)
        {
            if (PlayerModifyEventType.Augmentation == e.Type)
            {
                detectAugmentations(true);
            }
        }

        private void CharacterFilter_ChangePortalMode(object sender, ChangePortalModeEventArgs e)
        {
        }

        private void CharacterFilter_ChangeSettings(object sender, SettingsEventArgs e)
        {
        }

        private void CharacterFilter_ChangeShortcut(object sender, ChangeShortcutEventArgs e)
        {
        }

        private void CharacterFilter_ChangeSpellbar(object sender, ChangeSpellbarEventArgs e)
        {
        }

        private void CharacterFilter_ChangeVital(object sender, ChangeVitalEventArgs e)
        {
        }

        private void CharacterFilter_Death(object sender, DeathEventArgs e)
        {
        }

        /// <summary>
        /// A spellbook change can add a recall spell, so recalls are detected again and the view
        /// refreshed. Nothing happens if no connection can be opened.
        /// </summary>
        private void CharacterFilter_SpellbookChange(object sender, SpellbookEventArgs e)
        {
            if (establishDatabaseConnection())
            {
                detectRecalls(true);
            }
        }

        private void CharacterFilter_SpellCast(object sender, SpellCastEventArgs e)
        {
        }

        private void CharacterFilter_StatusMessage(object sender, StatusMessageEventArgs e)
        {
        }

        private void destroyCharStats()
        {
            Core.CharacterFilter.Login -= new EventHandler<LoginEventArgs>(CharacterFilter_Login);
            Core.CharacterFilter.LoginComplete -= new EventHandler(CharacterFilter_LoginComplete);
            Core.CharacterFilter.Logoff -= new EventHandler<LogoffEventArgs>(CharacterFilter_Logoff);
            Core.CharacterFilter.ChangeExperience -= new EventHandler<ChangeExperienceEventArgs>(CharacterFilter_ChangeExperience);
            Core.CharacterFilter.SpellbookChange -= new EventHandler<SpellbookEventArgs>(CharacterFilter_SpellbookChange);
            Core.CharacterFilter.ChangePlayer -= new EventHandler<ChangePlayerEventArgs>(CharacterFilter_ChangePlayer);
        }
        #endregion

        #region WorldEvents
        private void initWorldFilter() { }

        private void WorldFilter_ApproachVendor(object sender, ApproachVendorEventArgs e) { }
        private void WorldFilter_AcceptTrade(object sender, AcceptTradeEventArgs e) { }
        private void WorldFilter_AddTradeItem(object sender, AddTradeItemEventArgs e) { }
        private void WorldFilter_DeclineTrade(object sender, DeclineTradeEventArgs e) { }
        private void WorldFilter_EndTrade(object sender, EndTradeEventArgs e) { }
        private void WorldFilter_EnterTrade(object sender, EnterTradeEventArgs e) { }
        private void WorldFilter_FailToAddTradeItem(object sender, FailToAddTradeItemEventArgs e) { }
        private void WorldFilter_FailToCompleteTrade(object sender, EventArgs e) { }
        private void WorldFilter_ResetTrade(object sender, ResetTradeEventArgs e) { }
        private void WorldFilter_ChangeObject(object sender, ChangeObjectEventArgs e) { }
        private void WorldFilter_CreateObject(object sender, CreateObjectEventArgs e) { }
        private void WorldFilter_MoveObject(object sender, MoveObjectEventArgs e) { }
        private void WorldFilter_ReleaseDone(object sender, EventArgs e) { }
        private void WorldFilter_ReleaseObject(object sender, ReleaseObjectEventArgs e) { }
        private void destroyWorldFilter() { }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Returns an empty string for a name that is not in the loaded characters, or when nothing
        /// is loaded yet.
        /// </summary>
        private string getAccountAliasForCharacter(String character)
        {
            if (null != characters && characters.ContainsKey(character))
            {
                return getAccountAlias(characters[character].account);
            }
            return String.Empty;
        }
        /// <summary>
        /// Falls back to the raw account name when the account is unknown or its alias is empty. A
        /// blank alias therefore never shows.
        /// </summary>
        private string getAccountAlias(string name)
        {
            if (null != accounts && accounts.ContainsKey(name) && !String.IsNullOrEmpty(accounts[name].alias))
            { return accounts[name].alias; }
            return name;
        }

        private Character getSelectedCharacter()
        {
            if (choCharacter.Selected <= 0) { return null; }
            return (Character)choCharacter.Data[choCharacter.Selected];
        }

        /// <summary>
        /// Returns null before loadBaseData has run, or when the logged-in name is not among the
        /// loaded characters.
        /// </summary>
        private Character getCurrentCharacter()
        {
            if (null != characters && characters.ContainsKey(Core.CharacterFilter.Name))
            { return characters[Core.CharacterFilter.Name]; }
            return null;
        }

        private Boolean isCurrentCharacterSelected()
        {
            Character c = getSelectedCharacter();
            return null != c && Core.CharacterFilter.Name.Equals(c.name);
        }

        /// <summary>
        /// Takes Unix seconds, and a value below 1 means never recorded. Each unit is rounded up.
        /// For example, 1.2 days gives "2 days", 90 minutes gives "2 hours", and under a minute
        /// gives "1 minute". The same format is used for the stipend time.
        /// </summary>
        private string formatLastRare(double lastRare)
        {
            if (lastRare < 1) { return "(unknown)"; }

            TimeSpan delta = DateTime.UtcNow - UnixTime.toDateTimeUtc(lastRare);
            int count = 1;
            string label = "minute";
            if (delta.TotalDays > 1) { count = (int)Math.Ceiling(delta.TotalDays); label = "days"; }
            else if (delta.TotalHours > 1) { count = (int)Math.Ceiling(delta.TotalHours); label = "hours"; }
            else if (delta.TotalMinutes > 1) { count = (int)Math.Ceiling(delta.TotalMinutes); label = "minutes"; }

            return String.Format("{0} {1} ago", count, label);
        }

        /// <summary>
        /// TimeSpan.Days counts whole days only. With days = 6, a gap of 5 days 23 hours gives 5
        /// and returns false. A missing timestamp (below 1) counts as overdue.
        /// </summary>
        private Boolean isXdaysAgo(double timestamp, int days)
        {
            if (timestamp < 1) { return true; }
            return (UnixTime.toDateTimeUtc(UnixTime.NOW) - UnixTime.toDateTimeUtc(timestamp)).Days >= days;
        }



        private void jumpToCharacter(Character c)
        {
            if (null == c || String.IsNullOrEmpty(c.name))
            {
                choCharacter.Selected = 0;
                renderCharacter(null);
                return;
            }

            for (int idx = 1; idx < choCharacter.Count; idx++)
            {
                if (null == choCharacter.Data[idx]) { continue; }
                if (!c.name.Equals(((Character)choCharacter.Data[idx]).name)) { continue; }
                choCharacter.Selected = idx;
                renderCharacter(c);
                break;
            }
        }


        /// <summary>
        /// Detection and chat events always write to the logged-in character. So the view is
        /// redrawn only when that character is the one shown, after its cached detail is dropped.
        /// </summary>
        private void renderCurrentCharacterIfSelected()
        {
            if (!isCurrentCharacterSelected()) { return; }
            Character c = getSelectedCharacter();
            c.resetAdvancedData();
            renderCharacter(c);
        }

        /// <summary>
        /// A null character blanks every field and control. Ties, recalls and quests are looked up
        /// by each control's Name. The vassal, tie, recall and quest reads need dbConnection, so it
        /// must already be open.
        /// </summary>
        private void renderCharacter(Character c)
        {
            txtCharacter.Text = null == c ? String.Empty : c.name;
            txtLevel.Text = null == c ? String.Empty : c.level.ToString();
            txtRace.Text = null == c ? String.Empty : c.race;
            txtRank.Text = null == c ? String.Empty : c.rank.ToString();
            txtLastRare.Text = null == c ? String.Empty : formatLastRare(c.lastRare);
            txtLastStipend.Text = null == c ? String.Empty : formatLastRare(c.lastStipend);
            txtMonarch.Text = null == c ? String.Empty : c.monarch;
            txtPatron.Text = null == c ? String.Empty : c.patron;
            txtVassals.Text = null == c ? String.Empty : c.getVassals(dbConnection);
            renderAugs(c);

            Dictionary<String, Tie> ties = null == c ? new Dictionary<String, Tie>() : c.getTies(dbConnection);
            foreach (ITextBox edt in TieEdits)
            {
                edt.Text = (ties.ContainsKey(edt.Name)) ? ties[edt.Name].value : String.Empty;
            }

            Dictionary<String, Recall> recalls = null == c ? new Dictionary<String, Recall>() : c.getRecalls(dbConnection);
            foreach (ICheckBox cBox in RecallChecks)
            {
                cBox.Checked = recalls.ContainsKey(cBox.Name) && 0 < recalls[cBox.Name].status;
            }

            Dictionary<String, Quest> quests = null == c ? new Dictionary<String, Quest>() : c.getQuests(dbConnection);
            foreach (ICheckBox cBox in QuestChecks)
            {
                cBox.Checked = quests.ContainsKey(cBox.Name) && 0 < quests[cBox.Name].status;
            }
           

            // Resetting every tie dropdown to its blank entry 0 means picking any real entry later
            // raises a change. That change copies the entry into the edit box.
            foreach (ICombo dd in TieCombos) { dd.Selected = 0; }
        }

        /// <summary>
        /// Builds rows from a fixed table of known augmentations and their maximum counts, then
        /// adds the stored counts. Names ending in " Resistance" share one row: their counts add
        /// up, and each prefix is appended to the label. Unknown names with a positive count get
        /// their own row with max 0.
        /// </summary>
        private void renderAugs(Character c)
        {
            lstAugmentations.Clear();
            Dictionary<String, Augmentation> augs = null == c ? new Dictionary<String, Augmentation>() : c.getAugmentations(dbConnection);
            Dictionary<String, AugRow> augRows = new Dictionary<string, AugRow>();

            String augName = "+20% spell duration";
            augRows.Add(augName, new AugRow(augName, 0, 5));
            augName = "-5 items dropped on death";
            augRows.Add(augName, new AugRow(augName, 0, 3));
            augName = "Spells not lost on death";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "+5% experience bonus";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "+100% bonus to regen";
            augRows.Add(augName, new AugRow(augName, 0, 1));

            augName = "Resistances";
            // The key "Resistances" differs from the label "Resistance Bonus".
            // lstAugmentations_Selected maps any label starting with "Resistance " back to this
            // key.
            augRows.Add(augName, new AugRow("Resistance Bonus", 0, 2)); // resistances

            augName = "25% negation of critical hits";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "+3 Damage rating";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "+1% Critical Hits";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "+3 Critical Damage rating";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "+3 Damage reduction";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "+25% salvage material";
            augRows.Add(augName, new AugRow(augName, 0, 4));
            augName = "+5% chance of imbue";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "Specialize Armor Tinkering";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "Specialize Item Tinkering";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "Specialize Magic Item Tinkering";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "Specialize Weapon Tinkering";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "Specialize Salvaging";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "+10 Melee Skills";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "+10 Magic Skills";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "+10 Missile Skills";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "+5 ALL Skills";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "+20% burden capacity";
            augRows.Add(augName, new AugRow(augName, 0, 5));
            augName = "Infused Creature Magic";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "Infused Item Magic";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "Infused Life Magic";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "Infused Void Magic";
            augRows.Add(augName, new AugRow(augName, 0, 1));
            augName = "Infused War Magic";
            augRows.Add(augName, new AugRow(augName, 0, 1));

            foreach (Augmentation aug in augs.Values)
            {
                // For example, stored "Fire Resistance" 1 and "Cold Resistance" 1 give the row
                // "Resistance Bonus Fire Cold 2/2". Because the count meets the max of 2, the row
                // is gold.
                if (aug.name.EndsWith(" Resistance"))
                {
                    AugRow ar = augRows["Resistances"];
                    ar.cur += aug.count;
                    ar.name += " " + aug.name.Replace(" Resistance", "");
                }
                else if (augRows.ContainsKey(aug.name)) { augRows[aug.name].cur += aug.count; }
                else if (0 < aug.count) { augRows.Add(aug.name, new AugRow(aug.name, aug.count, 0)); }
                
            }

            foreach (AugRow row in augRows.Values)
            {
                IListRow aRow = lstAugmentations.AddRow();
                aRow[0][0] = String.Format("{0} {1}/{2}", row.name, row.cur, row.max);
                // A row is gold when its count reaches the maximum, and red otherwise. Rows with
                // max 0 always show gold.
                aRow[0].Color = row.cur >= row.max ? Color.Gold : Color.Red;
            }
        }

        /// <summary>
        /// A new list is built on every access, holding the four tie edit boxes. renderCharacter
        /// walks it to fill them from stored ties.
        /// </summary>
        private List<ITextBox> TieEdits
        {

            get
            {
                List<ITextBox> lst = new List<ITextBox>();
                lst.Add(PrimaryPortal);
                lst.Add(SecondaryPortal);
                lst.Add(Lifestone);
                lst.Add(LifestoneTie);
                return lst;
            }
        }

        private List<ICombo> TieCombos
        {
            get
            {
                List<ICombo> lst = new List<ICombo>();
                lst.Add(choPrimary);
                lst.Add(choSecondary);
                lst.Add(choLs);
                lst.Add(choLsTie);
                return lst;
            }
        }

        /// <summary>
        /// Fifteen recall check boxes. Each box's Name is the key used for stored recalls, and
        /// detectRecalls adds the same names.
        /// </summary>
        private List<ICheckBox> RecallChecks
        {
            get
            {
                List<ICheckBox> boxes = new List<ICheckBox>();
                boxes.Add(Aerlinthe);
                boxes.Add(AphusLassel);
                boxes.Add(Bur);
                boxes.Add(CandethKeep);
                boxes.Add(Colosseum);
                boxes.Add(FacilityHub);
                boxes.Add(GlendenWood);
                boxes.Add(GearKnightCamp);
                boxes.Add(MhoireForge);
                boxes.Add(MountLethe);
                boxes.Add(Neftet);
                boxes.Add(OlthoiNorth);
                boxes.Add(Sanctuary);
                boxes.Add(SingularityCaul);
                boxes.Add(Ulgrim);
                return boxes;
            }
        }

        /// <summary>
        /// Twelve quest check boxes, keyed by Name like the recall boxes. Four of them are the
        /// arena boss flags that saveColoBossFlags sets as a chain.
        /// </summary>
        private List<ICheckBox> QuestChecks
        {
            get
            {
                List<ICheckBox> boxes = new List<ICheckBox>();
                boxes.Add(LuminanceFlag);
                boxes.Add(JoinedSociety);
                boxes.Add(BurFlag);
                boxes.Add(SavingAsheron);
                boxes.Add(DarkIsleFlag);
                boxes.Add(VissidalFlag);
                boxes.Add(StoneFistsFlag);
                boxes.Add(AzaxisFlag);
                boxes.Add(KillagurgFlag);
                boxes.Add(DemonSwarmMatronFlag);
                boxes.Add(Ralirea);
                boxes.Add(ChasingOswald);
                return boxes;
            }
        }


        /// <summary>
        /// Index 0 is the blank entry added by initChoice and counts as no choice. Any other pick
        /// is copied into the paired edit box and saved as though it had been typed.
        /// </summary>
        private void tieDropDownChange(ICombo dd, ITextBox edt)
        {
            if (0 >= dd.Selected) { return; }
            edt.Text = dd.Text[dd.Selected];
            EditTie_End(edt, null);
        }

        #endregion

        #region Database Functions
        // Account Augmentation Database Management
        private void loadBaseData()
        {
            // Opens the connection, reconnecting and creating or upgrading the database if needed.
            // It then reloads both maps from disk, adds any missing account or character, and
            // refills the dropdown, the account list and the nickname. On failure the user is
            // told, and the view still renders from the current selection.
            if (establishDatabaseConnection(true, true))
            {
                accounts = Account.loadAll(dbConnection);
                characters = Character.loadAll(dbConnection);
                addAccountCharactersIfMissing();
                populateCharacterDropdown();
                populateAccountCharacterList();
                // The indexer is safe here because addAccountCharactersIfMissing has just added
                // the current account if it was absent.
                edtAccountNickname.Text = accounts[Core.CharacterFilter.AccountName].alias;
            }
            else { WriteToMainChat("Unable to load data. Please try again."); }

            renderCharacter(getSelectedCharacter());
        }

        /// <summary>
        /// Inserts the current account and any character from the login roster that has no stored
        /// row yet. New rows hold only a name and an account. If any were added, saveCharacter then
        /// fills in the logged-in character's stats.
        /// </summary>
        private void addAccountCharactersIfMissing()
        {
            if (!establishDatabaseConnection()) { return; }

            Boolean save = false;
            if (!accounts.ContainsKey(Core.CharacterFilter.AccountName))
            {
                Account acc = new Account();
                acc.name = Core.CharacterFilter.AccountName;
                acc.persist(dbConnection);
                accounts.Add(acc.name, acc);
            }

            for (int idx = 0; idx < Core.CharacterFilter.Characters.Count; idx++)
            {
                AccountCharInfo aci = Core.CharacterFilter.Characters[idx];
                if (!characters.ContainsKey(aci.Name))
                {
                    Character c = new Character();
                    c.name = aci.Name;
                    c.account = Core.CharacterFilter.AccountName;
                    c.persist(dbConnection);
                    characters.Add(c.name, c);
                    save = true;
                }
            }

            if (save) { saveCharacter(); }
        }

        private void detectTies()
        {
            detectTies(false);
        }

        /// <summary>
        /// Reads the inscriptions on inventory items line by line. Patterns are tried in this
        /// order: lifestone, lifestone tie, primary, secondary. The first line found for each slot
        /// wins. Slots that already have a stored tie are dropped, so detection never overwrites a
        /// value entered by hand.
        /// </summary>
        private void detectTies(Boolean render)
        {
            Dictionary<String, Tie> newTies = new Dictionary<string, Tie>();
            foreach (WorldObject wo in Core.WorldFilter.GetInventory())
            {
                String desc = wo.Values(StringValueKey.Inscription);
                if (String.IsNullOrEmpty(desc)) { continue; }

                // Splits on line feed only. Each line is matched separately, so one inscription
                // can fill several slots.
                String[] lines = desc.Split("\n".ToCharArray());
                foreach (String line in lines)
                {
                    Tie tie = new Tie();
                    if (lifestoneRE.IsMatch(line))
                    {
                        tie.name = Lifestone.Name;
                        tie.value = lifestoneRE.Match(line).Result("${to}");
                    }
                    else if (lifestoneTieRE.IsMatch(line))
                    {
                        tie.name = LifestoneTie.Name;
                        tie.value = lifestoneTieRE.Match(line).Result("${to}");
                    }
                    else if (primaryRE.IsMatch(line))
                    {
                        tie.name = PrimaryPortal.Name;
                        tie.value = primaryRE.Match(line).Result("${to}");
                    }
                    else if (secondaryRE.IsMatch(line))
                    {
                        tie.name = SecondaryPortal.Name;
                        tie.value = secondaryRE.Match(line).Result("${to}");
                    }

                    // Lines that match no pattern leave tie.name empty and are skipped. A later
                    // line for a slot that is already filled is ignored.
                    if (!String.IsNullOrEmpty(tie.name) && !newTies.ContainsKey(tie.name))
                    {
                        tie.character = Core.CharacterFilter.Name;
                        newTies.Add(tie.name, tie);
                    }
                }

                // The only keys are the four edit-box names, so a count above 3 means every slot
                // is filled. The scan stops after the item that filled the last one.
                if (newTies.Count > 3) { break; }
            }

            // Requires the logged-in character to be loaded, because getCurrentCharacter would
            // otherwise return null here.
            foreach (String cur in getCurrentCharacter().getTies(dbConnection).Keys)
            {
                if (newTies.ContainsKey(cur)) { newTies.Remove(cur); }
            }


            if (newTies.Count > 0)
            {
                List<String> lNew = new List<String>();

                foreach (Tie t in newTies.Values)
                {
                    t.character = Core.CharacterFilter.Name;
                    t.persist(dbConnection, true);
                    lNew.Add(t.ToString());
                }
                WriteToChat("Detected ties: " + String.Join(", ", lNew.ToArray()));

            }
            if (render) { renderCurrentCharacterIfSelected(); }
        }

        private void detectAugmentations()
        {
            detectAugmentations(false);
        }

        /// <summary>
        /// Reads each augmentation property id from AugmentationInfo.byID through GetCharProperty.
        /// When several ids share one name, the first positive count is kept. Every positive count
        /// is persisted with the true flag, and zero counts are not written.
        /// </summary>
        private void detectAugmentations(Boolean render)
        {
            Dictionary<int, String> allAugs = AugmentationInfo.byID();
            Dictionary<String, int> newAugs = new Dictionary<string, int>();

            foreach (int id in allAugs.Keys)
            {
                int count = Core.CharacterFilter.GetCharProperty(id);
                string name = allAugs[id];

                if (0 < count && !newAugs.ContainsKey(name))
                {
                    newAugs.Add(name, count);
                }
            }

            if (newAugs.Count > 0)
            {
                foreach (String name in newAugs.Keys)
                {
                    Augmentation aug = new Augmentation();
                    aug.character = Core.CharacterFilter.Name;
                    aug.name = name;
                    aug.count = newAugs[name];
                    aug.persist(dbConnection, true);
                }
            }
            
            if (render) { renderCurrentCharacterIfSelected(); }
        }

        private void detectRecalls()
        {
            detectRecalls(false);
        }

        /// <summary>
        /// Maps known spell ids to recall check-box names. Each stored recall that is also detected
        /// is either deleted and re-added when its status is 0, or dropped from the new list. So a
        /// recall unchecked by hand is checked again whenever the spell is known.
        /// </summary>
        private void detectRecalls(Boolean render)
        {
            List<String> newRecalls = new List<String>();

            if (Core.CharacterFilter.IsSpellKnown(2041)) { newRecalls.Add(Aerlinthe.Name); }
            if (Core.CharacterFilter.IsSpellKnown(2931)) { newRecalls.Add(AphusLassel.Name); }
            if (Core.CharacterFilter.IsSpellKnown(4084)) { newRecalls.Add(Bur.Name); }
            if (Core.CharacterFilter.IsSpellKnown(4214)) { newRecalls.Add(CandethKeep.Name); }
            if (Core.CharacterFilter.IsSpellKnown(4213)) { newRecalls.Add(Colosseum.Name); }
            if (Core.CharacterFilter.IsSpellKnown(3865)) { newRecalls.Add(GlendenWood.Name); }
            if (Core.CharacterFilter.IsSpellKnown(5330)) { newRecalls.Add(GearKnightCamp.Name); }
            if (Core.CharacterFilter.IsSpellKnown(4128)) { newRecalls.Add(MhoireForge.Name); }
            if (Core.CharacterFilter.IsSpellKnown(2813)) { newRecalls.Add(MountLethe.Name); }
            if (Core.CharacterFilter.IsSpellKnown(5541)) { newRecalls.Add(Neftet.Name); }
            if (Core.CharacterFilter.IsSpellKnown(4198)) { newRecalls.Add(OlthoiNorth.Name); }
            if (Core.CharacterFilter.IsSpellKnown(2023)) { newRecalls.Add(Sanctuary.Name); }
            if (Core.CharacterFilter.IsSpellKnown(2943)) { newRecalls.Add(SingularityCaul.Name); }
            if (Core.CharacterFilter.IsSpellKnown(5175)) { newRecalls.Add(FacilityHub.Name); }
            // Ulgrim Recall
            if (Core.CharacterFilter.IsSpellKnown(2914) || Core.CharacterFilter.IsSpellKnown(3856)) { newRecalls.Add(Ulgrim.Name); }

            foreach (KeyValuePair<String, Recall> kvp in getCurrentCharacter().getRecalls(dbConnection))
            {
                if (newRecalls.Contains(kvp.Key))
                {
                    if (0 == kvp.Value.status) { kvp.Value.delete(dbConnection); }
                    else { newRecalls.Remove(kvp.Key); }
                }
            }

            // Only recalls not already stored with a nonzero status reach this point. They are
            // saved with status 1 and listed in chat.
            if (newRecalls.Count > 0)
            {
                foreach (String name in newRecalls)
                {
                    Recall r = new Recall();
                    r.character = Core.CharacterFilter.Name;
                    r.name = name;
                    r.status = 1;
                    r.persist(dbConnection, true);
                }
                WriteToChat("Detected recalls: " + String.Join(", ", newRecalls.ToArray()));
            }
            if (render) { renderCurrentCharacterIfSelected(); }
        }

        /// <summary>
        /// Searches ties across every character in the database, matching on the text in the search
        /// box. Each hit is shown with its value, owner and that owner's account alias. An empty
        /// box or no matches only writes a chat message.
        /// </summary>
        private void searchTie(string name)
        {
            if (String.IsNullOrEmpty(edtSearchPortal.Text))
            {
                WriteToChat("Please type in the name of a tie you are looking for.");
                return;
            }

            if (!establishDatabaseConnection()) { return; }
            // Rows are removed from the end first, so the remaining indexes stay valid while the
            // list shrinks.
            for (int row = lstSearchPortal.RowCount; 0 < row; row--) { lstSearchPortal.RemoveRow(row - 1); }

            List<Tie> lstTies = Tie.findPortalByName(dbConnection, edtSearchPortal.Text);
            if (lstTies.Count < 1) {
                WriteToChat(String.Format("No tie to {0} found.", edtSearchPortal.Text));
                return;
            }

            try
            {
                foreach (Tie tie in lstTies)
                {
                    int row = lstSearchPortal.RowCount;
                    lstSearchPortal.AddRow();
                    lstSearchPortal[row][0][0] = tie.value;
                    lstSearchPortal[row][1][0] = tie.character;
                    lstSearchPortal[row][2][0] = getAccountAliasForCharacter(tie.character);
                }
            }
            catch (System.Exception ex) { WriteToMainChat(ex.Message); }
        }

        /// <summary>
        /// Each boss flag implies the ones before it. If only DemonSwarmMatronFlag is true, the
        /// other three become true as well. The flags are written to the logged-in character, not
        /// the selected one.
        /// </summary>
        private void saveColoBossFlags(Boolean StoneFistsFlag, Boolean AzaxisFlag, Boolean KillagurgFlag, Boolean DemonSwarmMatronFlag)
        {
            Character c = getCurrentCharacter();
            KillagurgFlag = KillagurgFlag || DemonSwarmMatronFlag;
            AzaxisFlag = AzaxisFlag || KillagurgFlag;
            StoneFistsFlag = StoneFistsFlag || AzaxisFlag;

            saveQuest(c, "DemonSwarmMatronFlag", DemonSwarmMatronFlag ? 1 : 0);
            saveQuest(c, "KillagurgFlag", KillagurgFlag ? 1 : 0);
            saveQuest(c, "AzaxisFlag", AzaxisFlag ? 1 : 0);
            saveQuest(c, "StoneFistsFlag", StoneFistsFlag ? 1 : 0);

            renderCurrentCharacterIfSelected();
        }

        /// <summary>
        /// Reuses the stored record when the name exists, so persist updates it rather than adding
        /// a second row. The character's cache is then cleared so the next read sees the new value.
        /// saveRecall and saveQuest follow the same steps.
        /// </summary>
        private void saveTie(String name, String value)
        {
            Character c = getSelectedCharacter();
            if (null == c) { return; }
            if (!establishDatabaseConnection()) { return; }

            Dictionary<String, Tie> ties = c.getTies(dbConnection);
            Tie tie = ties.ContainsKey(name) ? ties[name] : new Tie();
            tie.character = c.name;
            tie.name = name;
            tie.value = value;
            tie.persist(dbConnection);
            c.resetAdvancedData();
        }

        private void saveRecall(String name, int status)
        {
            Character c = getSelectedCharacter();
            if (null == c) { return; }
            if (!establishDatabaseConnection()) { return; }

            Dictionary<String, Recall> recalls = c.getRecalls(dbConnection);
            Recall recall = recalls.ContainsKey(name) ? recalls[name] : new Recall();
            recall.character = c.name;
            recall.name = name;
            recall.status = status;
            recall.persist(dbConnection);
            c.resetAdvancedData();
        }

        /// <summary>
        /// The short form applies the change to the character selected in the dropdown.
        /// saveColoBossFlags passes the logged-in character explicitly instead.
        /// </summary>
        private void saveQuest(String name, int status) { saveQuest(getSelectedCharacter(), name, status); }
        private void saveQuest(Character c, String name, int status)
        {
            if (null == c) { return; }
            if (!establishDatabaseConnection()) { return; }

            Dictionary<String, Quest> quests = c.getQuests(dbConnection);
            Quest quest = quests.ContainsKey(name) ? quests[name] : new Quest();
            quest.character = c.name;
            quest.name = name;
            quest.status = status;
            quest.persist(dbConnection);
            c.resetAdvancedData();
        }

        private void saveCharacter() { saveCharacter(0, 0, 0); }
        /// <summary>
        /// A zero timestamp means "keep the stored value". So saveCharacter(now, 0, 0) updates only
        /// lastRare. Level, rank, race, monarch and patron are always refreshed from the live
        /// character.
        /// </summary>
        private void saveCharacter(double lastRare, double lastStipend, double lastSocStipend)
        {
            Character c = null == characters ? null : characters[Core.CharacterFilter.Name];
            if (null == c) {
                WriteToMainChat("Something weird just happened. Seems this plugin doesn't even know the character you are logged in as.");
                WriteToMainChat("Honestly, I have no clue what could cause this or how to fix it. Sorry.");
                return;
            }
            if (!establishDatabaseConnection()) { return; }

            c.level = Core.CharacterFilter.Level;
            c.rank = Core.CharacterFilter.Rank;
            c.race = Core.CharacterFilter.Race;
            c.monarch = null == Core.CharacterFilter.Monarch ? String.Empty : Core.CharacterFilter.Monarch.Name;
            c.patron = null == Core.CharacterFilter.Patron ? String.Empty : Core.CharacterFilter.Patron.Name;

            if (0 < lastRare) { c.lastRare = lastRare; }
            if (0 < lastStipend) { c.lastStipend = lastStipend; }
            if (0 < lastSocStipend) { c.lastSocStipend = lastSocStipend; }

            c.persist(dbConnection);
            // Allegiance rows for this character are deleted and rebuilt from the current vassal
            // list on every save. Vassals no longer present therefore disappear.
            Allegiance.deleteForCharacter(dbConnection, c.name);
            foreach (AllegianceInfoWrapper aiw in Core.CharacterFilter.Vassals)
            {
                // Vassals whose rank is above the character's own rank are not recorded.
                if (aiw.Rank > c.rank) { continue; }
                Allegiance a = new Allegiance();
                a.character = c.name;
                a.vassal = aiw.Name;
                a.monarch = null == Core.CharacterFilter.Monarch ? String.Empty : Core.CharacterFilter.Monarch.Name;
                a.patron = null == Core.CharacterFilter.Patron ? String.Empty : Core.CharacterFilter.Patron.Name;
                a.persist(dbConnection);
            }
            c.resetAdvancedData();
        }


        #endregion

        #region Database Connection Helper
        private String getDatabaseFileName()
        {
            // Returns null before a server is known. That happens before login, because the file
            // name depends on the server name.
            if (null == Core.CharacterFilter || String.IsNullOrEmpty(Core.CharacterFilter.Server)) { return null; }
            return settingsFolder + DIR_SEP + Core.CharacterFilter.Server + ".sqlite";
        }

        /// <summary>
        /// A new file starts at version 0 and so gets the full schema. For an existing file, the
        /// version is read from _meta. A missing row or unparsable text leaves it at 0. Any version
        /// below DB_VERSION is then upgraded step by step.
        /// </summary>
        private void createDatabaseIfNotExists()
        {
            String dbFile = getDatabaseFileName();
            int dbVersion = 0;
            if (!System.IO.File.Exists(dbFile))
            {
                SQLiteConnection.CreateFile(dbFile);
                WriteToMainChat("Created SQLite DB " + dbFile);
            }
            else if (establishDatabaseConnection())
            {
                using (SQLiteCommand cmd = dbConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT value FROM _meta WHERE key = @key";
                    cmd.Parameters.AddWithValue("@key", "version");
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read()) { try { dbVersion = int.Parse(r.GetString(0)); } catch (Exception ex) { ZenviroTools.Logger.fatal(errorLogFile, ex); } }
                    }
                }
            }

            if (dbVersion < DB_VERSION && establishDatabaseConnection())
            {
                updateTables(dbConnection, dbVersion);
            }
        }

        /// <summary>
        /// Each block runs when the stored version is below its step. For example, from 2 runs
        /// steps 3, 4 and 5 in order. Every block ends by writing its own number to _meta, so a
        /// failed step leaves the last completed version recorded.
        /// </summary>
        private void updateTables(SQLiteConnection con, int from)
        {
            if (from < 1)
            {
                runQuery("CREATE TABLE _meta (key TEXT PRIMARY KEY, value TEXT);");
                runQuery("CREATE TABLE accounts (id TEXT PRIMARY KEY, name TEXT, alias TEXT);");
                runQuery("CREATE TABLE allegiance (id TEXT PRIMARY KEY, character TEXT, monarch TEXT, patron TEXT, vassal TEXT);");
                runQuery("CREATE TABLE characters (id TEXT PRIMARY KEY, race TEXT, level NUMERIC, name TEXT, account TEXT);");
                runQuery("CREATE TABLE quests (id TEXT PRIMARY KEY, name TEXT, character TEXT, status NUMERIC);");
                runQuery("CREATE TABLE recalls (id TEXT PRIMARY KEY, name TEXT, character TEXT, status NUMERIC);");
                runQuery("CREATE TABLE ties (id TEXT PRIMARY KEY, character TEXT, name TEXT, value TEXT);");
                runQuery("INSERT INTO _meta (key, value) VALUES('version', 1)");
            }

            if (from < 2)
            {
                // To add columns, the characters table is rebuilt through a temporary copy. The
                // new columns get defaults: rank 0, and empty strings for monarch and patron.
                runQuery("CREATE TEMPORARY TABLE TEMP_TABLE(id, race, level, name, account)");
                runQuery("INSERT INTO TEMP_TABLE SELECT id, race, level, name, account FROM characters");
                runQuery("DROP TABLE characters");
                runQuery("CREATE TABLE characters (id TEXT PRIMARY KEY, race TEXT, level NUMERIC, name TEXT, account TEXT, monarch TEXT, patron TEXT, rank NUMERIC)");
                runQuery("INSERT INTO characters(id, race, level, name, account, rank, monarch, patron) SELECT id, race, level, name, account, 0, '', '' FROM TEMP_TABLE");
                runQuery("DROP TABLE TEMP_TABLE");
                runQuery("UPDATE _meta SET value = 2 WHERE key = 'version'");
            }

            if (from < 3)
            {
                runQuery("CREATE TABLE augmentation (id TEXT PRIMARY KEY, name TEXT, character TEXT, count NUMERIC);");
                runQuery("UPDATE _meta SET value = 3 WHERE key = 'version'");
            }

            if (from < 4)
            {
                runQuery("CREATE TEMPORARY TABLE TEMP_TABLE (id TEXT PRIMARY KEY, race TEXT, level NUMERIC, name TEXT, account TEXT, monarch TEXT, patron TEXT, rank NUMERIC)");
                runQuery("INSERT INTO TEMP_TABLE SELECT id, race, level, name, account, monarch, patron, rank FROM characters");
                runQuery("DROP TABLE characters");
                runQuery("CREATE TABLE characters (id TEXT PRIMARY KEY, race TEXT, level NUMERIC, name TEXT, account TEXT, monarch TEXT, patron TEXT, rank NUMERIC, lastRare NUMERIC)");
                runQuery("INSERT INTO characters(id, race, level, name, account, rank, monarch, patron, lastRare) SELECT id, race, level, name, account, rank, monarch, patron, 0 FROM TEMP_TABLE");
                runQuery("DROP TABLE TEMP_TABLE");
                runQuery("UPDATE _meta SET value = 4 WHERE key = 'version'");
            }

            if (from < 5)
            {
                runQuery("CREATE TEMPORARY TABLE TEMP_TABLE (id TEXT PRIMARY KEY, race TEXT, level NUMERIC, name TEXT, account TEXT, monarch TEXT, patron TEXT, rank NUMERIC, lastRare NUMERIC)");
                runQuery("INSERT INTO TEMP_TABLE SELECT id, race, level, name, account, monarch, patron, rank, lastRare FROM characters");
                runQuery("DROP TABLE characters");
                runQuery("CREATE TABLE characters (id TEXT PRIMARY KEY, race TEXT, level NUMERIC, name TEXT, account TEXT, monarch TEXT, patron TEXT, rank NUMERIC, lastRare NUMERIC, lastStipend NUMERIC, lastSocStipend NUMERIC)");
                runQuery("INSERT INTO characters(id, race, level, name, account, rank, monarch, patron, lastRare, lastStipend, lastSocStipend) " +
                    "SELECT id, race, level, name, account, rank, monarch, patron, lastRare, 0, 0 FROM TEMP_TABLE");
                runQuery("DROP TABLE TEMP_TABLE");
                runQuery("UPDATE _meta SET value = 5 WHERE key = 'version'");
            }

            if (from < DB_VERSION) { WriteToMainChat(String.Format("Updated database schema from v{0} to v{1}", from, DB_VERSION)); }
        }

        /// <summary>
        /// Runs one statement on the shared connection. Exceptions are not caught here, so they
        /// reach the caller; during setup that is establishDatabaseConnection's handler.
        /// </summary>
        private void runQuery(String query)
        {
            using (SQLiteCommand cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = query;
                cmd.ExecuteNonQuery();
            }
        }

        private Boolean establishDatabaseConnection() { return establishDatabaseConnection(false, false); }
        private Boolean establishDatabaseConnection(Boolean reconnect) { return establishDatabaseConnection(true, false); }
        /// <summary>
        /// Opens the connection lazily on first use. createDb runs the schema check before opening,
        /// and that check opens the connection itself through the no-argument overload; that
        /// connection is kept. A Broken or Closed connection is disposed. It is reopened once only
        /// when reconnect is true. On any exception the connection is dropped, and the method
        /// returns false.
        /// </summary>
        private Boolean establishDatabaseConnection(Boolean reconnect, Boolean createDb)
        {
            // createDatabaseIfNotExists can open the connection itself through the no-argument
            // overload. Hence the second null check, which keeps that connection instead of
            // opening another.
            try
            {
                if (null == dbConnection)
                {
                    if (createDb) { createDatabaseIfNotExists(); }
                    if (null == dbConnection)
                    {
                        dbConnection = new SQLiteConnection("Data Source=" + getDatabaseFileName());
                        dbConnection.Open();
                    }
                }

                if (ConnectionState.Broken == dbConnection.State || ConnectionState.Closed == dbConnection.State)
                {
                    destroyDatabaseConnection();
                    return reconnect ? establishDatabaseConnection() : false;
                }
            }
            catch (Exception ex)
            {
                ZenviroTools.Logger.error(errorLogFile, ex);
                WriteToMainChat("Failed to open database: " + ex.Message);
                destroyDatabaseConnection();
            }
            return null != dbConnection;
        }

        /// <summary>
        /// The field is set to null in finally, so it is cleared even if Dispose throws. The next
        /// establishDatabaseConnection call then opens afresh.
        /// </summary>
        private void destroyDatabaseConnection()
        {
            try { if (null != dbConnection) { dbConnection.Dispose(); } }
            finally { dbConnection = null; }
        }
        #endregion

        #region Chat-related functions
        private void initChatEvents()
        {
            // Listens to incoming chat for rare, stipend and coin messages, and to typed command
            // lines for the "/fn" command.
            this.Core.ChatBoxMessage += new EventHandler<ChatTextInterceptEventArgs>(Core_ChatBoxMessage);
            this.Core.CommandLineText += new EventHandler<ChatParserInterceptEventArgs>(Core_CommandLineText);
        }

        private void Core_ChatBoxMessage(object sender, ChatTextInterceptEventArgs e)
        {
            Boolean save = false;
            // The text is trimmed before matching, so the exact-match comparisons below ignore
            // surrounding whitespace and line breaks.
            String msg = e.Text.Trim();

            // Only a rare found by the logged-in character counts: the finder must have its name.
            if (rareRegex.IsMatch(msg) && Core.CharacterFilter.Name.Equals(rareRegex.Match(msg).Groups["who"].Value))
            {
                saveCharacter(UnixTime.NOW, 0, 0);
                save = true;
            }
            else if ("Monroe gives you Stipend.".Equals(msg))
            {
                // Only this exact stipend line updates lastStipend, leaving the last-rare and
                // society-stipend times as stored.
                saveCharacter(0, UnixTime.NOW, 0);
                save = true;
            }
            else if (msg.StartsWith("Master Arbitrator gives you ") && msg.EndsWith(" Colosseum Coins."))
            {
                // A coin reward message marks all four arena boss flags on the logged-in
                // character. The chain in saveColoBossFlags would imply the other three from the
                // last one anyway.
                saveColoBossFlags(true, true, true, true);
                save = true;
            }
            

            // Any recorded event redraws the logged-in character, if it is shown, and recolors the
            // account list, whose red and gold colors depend on these timestamps.
            if (save)
            {
                renderCurrentCharacterIfSelected();
                populateAccountCharacterList();
            }

        }

        

        private void Core_CommandLineText(object sender, ChatParserInterceptEventArgs e)
        {
            try
            {
                // Ignores commands until settings are loaded, lines another handler has already
                // eaten, and text without the prefix. Setting Eat on a match stops the command
                // from being sent as chat.
                if (null == pluginSettings || e.Eat || !e.Text.StartsWith(COMMAND_PREFIX)) { return; }

                if (e.Text.Equals(COMMAND_PREFIX + CMD_AUGS))
                {
                    detectAugmentations(true);
                    e.Eat = true;
                }
            }
            catch (Exception ex) { ZenviroTools.Logger.log(errorLogFile, ex); }
        }

        private void destroyChatEvents()
        {
            this.Core.ChatBoxMessage -= new EventHandler<ChatTextInterceptEventArgs>(Core_ChatBoxMessage);
            this.Core.CommandLineText -= new EventHandler<ChatParserInterceptEventArgs>(Core_CommandLineText);
        }

        /// <summary>
        /// Always writes to the log file. The message is echoed to chat when settings are not
        /// loaded yet, or when their Debug flag is on.
        /// </summary>
        private void Debug(String message)
        {
            ZenviroTools.Logger.debug(errorLogFile, message);
            if (null == pluginSettings || pluginSettings.Debug) { WriteToChat(message); }
        }

        private void WriteToChat(String message)
        {
            // The target is OutputTo plus one, and defaults to 1 without settings. For example,
            // OutputTo 2 sends to target 3. WriteToMainChat always uses 1.
            WriteToChat(message, (null == pluginSettings ? 0 : pluginSettings.OutputTo) + 1);
        }

        private void WriteToMainChat(String message)
        {
            WriteToChat(message, 1);
        }

        private void WriteToChat(String message, int target)
        {
            try
            {
                // Every line is prefixed with "[SelveRio] " and written in MessageColor. A failure
                // is logged rather than thrown, so chat output never breaks a handler.
                Host.Actions.AddChatText(String.Format("[{0}] {1}", PLUGIN, message), MessageColor, target);
            }
            catch (Exception ex) { ZenviroTools.Logger.error(errorLogFile, ex); }
        }

        #endregion

        #region Settings
        private void loadSettings()
        {
            // Loads from settingsFile and then fills the four tie dropdowns. Runs at every login
            // and on Reload All.
            pluginSettings = PluginSettings.load(settingsFile, errorLogFile);
            initSettings();
            WriteToMainChat("Settings loaded.");
        }

        private void saveSettings()
        {
            // Uses pluginSettings without a null check, so it relies on loadSettings having run at
            // login first.
            pluginSettings.lifestones = makeDistinct(pluginSettings.lifestones);
            pluginSettings.ties = makeDistinct(pluginSettings.ties);
            pluginSettings.save(settingsFile, errorLogFile);
        }

        private void initSettings()
        {
            pluginSettings.lifestones = makeDistinct(pluginSettings.lifestones);
            pluginSettings.ties = makeDistinct(pluginSettings.ties);
            initChoice(choPrimary, pluginSettings.ties);
            initChoice(choSecondary, pluginSettings.ties);
            initChoice(choLs, pluginSettings.lifestones);
            initChoice(choLsTie, pluginSettings.lifestones);
        }

        private void initChoice(ICombo cho, List<String> lst)
        {
            cho.Clear();
            cho.Add("");
            foreach (String s in lst) { cho.Add(s); }
        }

        /// <summary>
        /// Drops duplicates and returns the strings sorted by the default string comparer. For
        /// example, ["b", "a", "b"] becomes ["a", "b"]. Both lists in the settings pass through
        /// here before use and before saving.
        /// </summary>
        public static List<String> makeDistinct(List<String> input)
        {
            SortedList<string, string> sl = new SortedList<string, string>();
            foreach (String s in input)
            {
                if (sl.ContainsKey(s)) { continue; }
                sl.Add(s, s);
            }
            return new List<string>(sl.Values);
        }
        #endregion
    }
}
