// Stand-in for Decal's Decal.Adapter.Wrappers namespace: only the members this plugin calls, plus the host's side that a test or the example drives.
using System;
using System.Collections.Generic;

namespace Decal.Adapter.Wrappers
{
    public class PluginHost
    {
        public HooksWrapper Actions { get; } = new HooksWrapper();
        public MyClasses.MetaViewWrappers.View view;
    }

    public class HooksWrapper
    {
        public readonly List<ChatLine> chat = new List<ChatLine>();
        /// <summary>
        /// Only appends the line to the chat list, which printChat in the example reads; Decal's
        /// AddChatText shows the text in the game's chat window instead.
        /// </summary>
        public void AddChatText(String text, int color, int target) { chat.Add(new ChatLine(text, color, target)); }
    }

    public class ChatLine
    {
        public readonly String text;
        public readonly int color;
        public readonly int target;

        public ChatLine(String text, int color, int target)
        {
            this.text = text;
            this.color = color;
            this.target = target;
        }
    }

    public class CharacterFilter
    {
        public String AccountName { get; set; }
        public String Name { get; set; }
        public String Server { get; set; }
        public String Race { get; set; }
        public int Level { get; set; }
        public int Rank { get; set; }
        public AllegianceInfoWrapper Monarch { get; set; }
        public AllegianceInfoWrapper Patron { get; set; }
        public List<AllegianceInfoWrapper> Vassals { get; set; } = new List<AllegianceInfoWrapper>();
        public List<AccountCharInfo> Characters { get; set; } = new List<AccountCharInfo>();
        public readonly Dictionary<int, int> properties = new Dictionary<int, int>();
        public readonly HashSet<int> spells = new HashSet<int>();

        public event EventHandler<LoginEventArgs> Login;
        public event EventHandler LoginComplete;
        public event EventHandler<LogoffEventArgs> Logoff;
        public event EventHandler<ChangeExperienceEventArgs> ChangeExperience;
        public event EventHandler<SpellbookEventArgs> SpellbookChange;
        public event EventHandler<ChangePlayerEventArgs> ChangePlayer;

        public int GetCharProperty(int id) { return properties.GetValueOrDefault(id); }
        public Boolean IsSpellKnown(int id) { return spells.Contains(id); }

        public void raiseLogin() { Login?.Invoke(this, new LoginEventArgs()); }
        public void raiseLoginComplete() { LoginComplete?.Invoke(this, EventArgs.Empty); }
        public void raiseLogoff() { Logoff?.Invoke(this, new LogoffEventArgs()); }
        public void raiseChangeExperience() { ChangeExperience?.Invoke(this, new ChangeExperienceEventArgs()); }
        public void raiseSpellbookChange() { SpellbookChange?.Invoke(this, new SpellbookEventArgs()); }
        public void raiseChangePlayer(PlayerModifyEventType type) { ChangePlayer?.Invoke(this, new ChangePlayerEventArgs(type)); }
    }

    public class AllegianceInfoWrapper
    {
        public String Name { get; }
        public int Rank { get; }

        public AllegianceInfoWrapper(String name, int rank)
        {
            Name = name;
            Rank = rank;
        }
    }

    public class AccountCharInfo
    {
        public String Name { get; }
        public AccountCharInfo(String name) { Name = name; }
    }

    public class WorldFilter
    {
        public readonly List<WorldObject> inventory = new List<WorldObject>();
        public IEnumerable<WorldObject> GetInventory() { return inventory; }
    }

    public enum StringValueKey { Inscription }

    public class WorldObject
    {
        private readonly String inscription;
        public WorldObject(String inscription) { this.inscription = inscription; }
        public String Values(StringValueKey key) { return StringValueKey.Inscription == key ? inscription : String.Empty; }
    }

    public enum PlayerModifyEventType { Augmentation }

    public class ChangePlayerEventArgs : EventArgs
    {
        public PlayerModifyEventType Type { get; }
        public ChangePlayerEventArgs(PlayerModifyEventType type) { Type = type; }
    }

    public class LoginEventArgs : EventArgs { }
    public class LogoffEventArgs : EventArgs { }
    public class ChangeExperienceEventArgs : EventArgs { }
    public class SpellbookEventArgs : EventArgs { }
    public class ChangeEnchantmentsEventArgs : EventArgs { }
    public class ChangeFellowshipEventArgs : EventArgs { }
    public class ChangePortalModeEventArgs : EventArgs { }
    public class SettingsEventArgs : EventArgs { }
    public class ChangeShortcutEventArgs : EventArgs { }
    public class ChangeSpellbarEventArgs : EventArgs { }
    public class ChangeVitalEventArgs : EventArgs { }
    public class DeathEventArgs : EventArgs { }
    public class SpellCastEventArgs : EventArgs { }
    public class StatusMessageEventArgs : EventArgs { }
    public class ApproachVendorEventArgs : EventArgs { }
    public class AcceptTradeEventArgs : EventArgs { }
    public class AddTradeItemEventArgs : EventArgs { }
    public class DeclineTradeEventArgs : EventArgs { }
    public class EndTradeEventArgs : EventArgs { }
    public class EnterTradeEventArgs : EventArgs { }
    public class FailToAddTradeItemEventArgs : EventArgs { }
    public class ResetTradeEventArgs : EventArgs { }
    public class ChangeObjectEventArgs : EventArgs { }
    public class CreateObjectEventArgs : EventArgs { }
    public class MoveObjectEventArgs : EventArgs { }
    public class ReleaseObjectEventArgs : EventArgs { }
}
