/*
 * Builds a throwaway host for one plugin: a fresh temp folder becomes HOME, and the character
 * filter gets a server, an account and two characters. Tests call start, or login (start followed
 * by the login and login-complete events), to run a new PluginCore, then drive and read its view
 * by control name. The folder, host and core live as long as one Game. Dispose stops the plugin
 * only if its view is still open, then deletes the folder with everything the plugin wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using MyClasses.MetaViewWrappers;
using SelveRio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelveRio.Tests
{
    /// <summary>
    /// The host around one plugin: Alice (level 50) and Bob on account acc1 of server Frostfell,
    /// with HOME in a scratch folder. HOME/Documents stands for My Documents, and the settings
    /// folder is the entry "Documents\Decal Plugins\SelveRio" beside it.
    /// </summary>
    public class Game : IDisposable
    {
        /// <summary>
        /// A GUID-named folder per Game keeps settings and database files from leaking between
        /// tests.
        /// </summary>
        public readonly String root = Path.Combine(Path.GetTempPath(), "selverio-" + Guid.NewGuid().ToString("N"));
        public readonly PluginHost host = new PluginHost();
        public readonly CoreManager core = new CoreManager();
        public PluginCore plugin;

        public Game()
        {
            Directory.CreateDirectory(Path.Combine(root, "home", "Documents"));
            // HOME is process-wide, so every Game overwrites it; this is why the assembly turns
            // off parallel test runs.
            Environment.SetEnvironmentVariable("HOME", Path.Combine(root, "home"));
            filter.Server = "Frostfell";
            filter.AccountName = "acc1";
            filter.Name = "Alice";
            filter.Level = 50;
            filter.Characters.Add(new AccountCharInfo("Alice"));
            filter.Characters.Add(new AccountCharInfo("Bob"));
        }

        public CharacterFilter filter { get { return core.CharacterFilter; } }

        public String settingsFolder { get { return Path.Combine(root, "home", "Documents") + @"\Decal Plugins\SelveRio"; } }

        public void start()
        {
            plugin = new PluginCore();
            plugin.start(host, core);
        }

        public void login()
        {
            start();
            filter.raiseLogin();
            filter.raiseLoginComplete();
        }

        /// <summary>
        /// A new PluginCore replaces the stopped one, so only what the old one wrote to disk
        /// carries over.
        /// </summary>
        public void relogin()
        {
            plugin.stop();
            login();
        }

        /// <summary>
        /// The view's indexer throws KeyNotFoundException for an unknown name, and the cast throws
        /// if the control is of another type.
        /// </summary>
        public T control<T>(String name) { return (T)host.view[name]; }

        public String text(String name)
        {
            IControl c = host.view[name];
            // Anything that is not a text box is cast to IStaticText, so asking this for a
            // checkbox or button throws.
            return c is ITextBox ? ((ITextBox)c).Text : ((IStaticText)c).Text;
        }

        public Boolean isChecked(String name) { return control<ICheckBox>(name).Checked; }

        public void select(String combo, String item)
        {
            Combo c = control<Combo>(combo);
            // An item not in the combo gives IndexOf -1, and select still fires Change with -1.
            c.select(new List<String>(c.Text).IndexOf(item));
        }

        /// <summary>
        /// The list's rows, each as its cells joined by " | ".
        /// </summary>
        public List<String> rows(String list)
        {
            IList l = control<IList>(list);
            List<String> result = new List<String>();
            for (int r = 0; r < l.RowCount; r++)
            {
                List<String> cells = new List<String>();
                // Only sub-value 0 of each cell is read; a null value formats as an empty string,
                // so a row holding "Alice" and 50 becomes "Alice | 50".
                for (int c = 0; c < ((ListBox)l).columns; c++) { cells.Add(String.Format("{0}", l[r][c][0])); }
                result.Add(String.Join(" | ", cells));
            }
            return result;
        }

        public List<String> chat
        {
            get { return host.Actions.chat.ConvertAll(line => line.text); }
        }

        public void Dispose()
        {
            // Skips stop when the plugin never started (no view) or was already stopped, since a
            // stopped plugin's view is marked disposed.
            if (null != host.view && !host.view.disposed) { plugin.stop(); }
            Directory.Delete(root, true);
        }
    }
}
