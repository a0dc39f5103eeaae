// The example host: a console stand-in for the game client and the player, driving SelveRio's PluginCore through the stubs with commands read from standard input.
using System;
using System.Collections.Generic;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using MyClasses.MetaViewWrappers;
using SelveRio;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// One host is shared by every plugin instance that "login" starts. Its chat list therefore
        /// keeps growing across logins, and printed indexes into it.
        /// </summary>
        private static readonly PluginHost host = new PluginHost();
        /// <summary>
        /// The index of the next chat line not yet written to the console.
        /// </summary>
        private static int printed;

        public static void Main()
        {
            CoreManager core = new CoreManager();
            CharacterFilter cf = core.CharacterFilter;
            PluginCore plugin = null;
            String line;
            // Reads until end of input, so a script file piped in runs to its end.
            while (null != (line = Console.ReadLine()))
            {
                line = line.Trim();
                if (0 == line.Length || line.StartsWith("#")) { continue; }
                // Splits into the command word and the rest, which may itself contain spaces.
                String[] words = line.Split(' ', 2);
                String arg = 1 < words.Length ? words[1].Trim() : String.Empty;
                // For "NAME NUMBER" and "CONTROL VALUE" arguments: the last word and what is before it.
                int cut = arg.LastIndexOf(' ');
                // Example: "vassal Eve Smith 12" gives arg "Eve Smith 12", cut 9, head "Eve Smith"
                // and last "12". With no space, cut is -1, so both head and last are the whole
                // arg.
                String head = 0 > cut ? arg : arg.Substring(0, cut);
                String last = arg.Substring(cut + 1);
                switch (words[0])
                {
                    case "server": cf.Server = arg; break;
                    case "account": cf.AccountName = arg; break;
                    // Sets the current character and also lists it among the account's characters,
                    // while "alt" only lists another one.
                    case "character": cf.Name = arg; cf.Characters.Add(new AccountCharInfo(arg)); break;
                    case "alt": cf.Characters.Add(new AccountCharInfo(arg)); break;
                    case "level": cf.Level = int.Parse(arg); break;
                    case "rank": cf.Rank = int.Parse(arg); break;
                    case "race": cf.Race = arg; break;
                    case "monarch": cf.Monarch = new AllegianceInfoWrapper(arg, 0); break;
                    case "patron": cf.Patron = new AllegianceInfoWrapper(arg, 0); break;
                    case "vassal": cf.Vassals.Add(new AllegianceInfoWrapper(head, int.Parse(last))); break;
                    case "spell": cf.spells.Add(int.Parse(arg)); break;
                    case "property": cf.properties[int.Parse(head)] = int.Parse(last); break;
                    // A literal backslash-n typed in the input becomes a newline, so a multi-line
                    // inscription fits on one input line.
                    case "item": core.WorldFilter.inventory.Add(new WorldObject(arg.Replace("\\n", "\n"))); break;
                    case "login":
                        // The previous plugin is stopped first, so two instances never handle the
                        // same events.
                        if (null != plugin) { plugin.stop(); }
                        plugin = new PluginCore();
                        // start comes before the events so the plugin's handlers are attached when
                        // Login and then LoginComplete fire.
                        plugin.start(host, core);
                        cf.raiseLogin();
                        cf.raiseLoginComplete();
                        break;
                    case "chat": core.raiseChatBoxMessage(arg); break;
                    // The new value is stored before the event, so a handler that reads it sees
                    // the new level. learn and augment follow the same order.
                    case "levelup": cf.Level = int.Parse(arg); cf.raiseChangeExperience(); break;
                    case "learn": cf.spells.Add(int.Parse(arg)); cf.raiseSpellbookChange(); break;
                    case "augment": cf.properties[int.Parse(head)] = int.Parse(last); cf.raiseChangePlayer(PlayerModifyEventType.Augmentation); break;
                    case "logoff": cf.raiseLogoff(); break;
                    case "select": ((Combo)host.view[head]).select(int.Parse(last)); break;
                    case "type":
                        String[] typed = arg.Split(' ', 2);
                        ((TextBox)host.view[typed[0]]).type(1 < typed.Length ? typed[1] : String.Empty);
                        break;
                    // Any value other than exactly "on" unchecks the box.
                    case "check": ((CheckBox)host.view[head]).check("on" == last); break;
                    case "click": ((Button)host.view[arg]).click(); break;
                    case "pick": ((ListBox)host.view[head]).pick(int.Parse(last)); break;
                    case "show": show(); break;
                    default:
                        // No case begins with "/", so every slash line comes here. The printout
                        // tells whether a command-line handler reported the text as handled.
                        if (line.StartsWith("/")) { Console.WriteLine(core.raiseCommandLineText(line) ? "(eaten)" : "(passed)"); }
                        else { Console.WriteLine("unknown command: " + line); }
                        break;
                }
                // Runs after every input line, known or not, so chat written by any handler
                // appears right after the command that caused it.
                printChat();
            }
            if (null != plugin)
            {
                plugin.stop();
                // Shows the chat that stop itself produced.
                printChat();
            }
        }

        private static void printChat()
        {
            for (; printed < host.Actions.chat.Count; printed++)
            {
                Console.WriteLine("[{0}] {1}", host.Actions.chat[printed].target, host.Actions.chat[printed].text);
            }
        }

        private static void show()
        {
            foreach (IControl c in host.view.controls)
            {
                switch (c)
                {
                    case StaticText s: Console.WriteLine("{0}: {1}", c.Name, s.Text); break;
                    case TextBox t: Console.WriteLine("{0}: {1}", c.Name, t.Text); break;
                    case CheckBox b: Console.WriteLine("{0}: {1}", c.Name, b.Checked ? "[x]" : "[ ]"); break;
                    case Combo o:
                        List<String> items = new List<String>();
                        // Marks the selected entry with asterisks, for example "North | *South* |
                        // East".
                        for (int i = 0; i < o.Count; i++) { items.Add(i == o.Selected ? "*" + o.Text[i] + "*" : o.Text[i]); }
                        Console.WriteLine("{0}: {1}", c.Name, String.Join(" | ", items));
                        break;
                    case ListBox l:
                        Console.WriteLine(c.Name + ":");
                        for (int r = 0; r < l.RowCount; r++)
                        {
                            List<String> cells = new List<String>();
                            // Each cell shows its first value and then its color's name, for
                            // example "Alice (White)".
                            for (int col = 0; col < l.columns; col++) { cells.Add(String.Format("{0} ({1})", l[r][col][0], l[r][col].Color.Name)); }
                            Console.WriteLine("  " + String.Join(" | ", cells));
                        }
                        break;
                    default: Console.WriteLine(c.Name); break;
                }
            }
        }
    }
}
