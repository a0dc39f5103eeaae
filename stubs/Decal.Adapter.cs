// Stand-in for Decal's Decal.Adapter assembly: only the members this plugin calls, plus the host's side that a test or the example drives.
using System;
using Decal.Adapter.Wrappers;

namespace Decal.Adapter
{
    public class FriendlyNameAttribute : Attribute
    {
        public readonly String name;
        public FriendlyNameAttribute(String name) { this.name = name; }
    }

    public abstract class PluginBase
    {
        protected PluginHost Host { get; private set; }
        protected CoreManager Core { get; private set; }
        protected abstract void Startup();
        protected abstract void Shutdown();

        /// <summary>
        /// Decal itself sets Host and Core and calls Startup when it loads a plugin, and Shutdown
        /// when it unloads it; here a test must call start and stop.
        /// </summary>
        public void start(PluginHost host, CoreManager core)
        {
            Host = host;
            Core = core;
            Startup();
        }

        public void stop() { Shutdown(); }
    }

    public class CoreManager
    {
        public CharacterFilter CharacterFilter { get; } = new CharacterFilter();
        public WorldFilter WorldFilter { get; } = new WorldFilter();
        public event EventHandler<ChatTextInterceptEventArgs> ChatBoxMessage;
        public event EventHandler<ChatParserInterceptEventArgs> CommandLineText;

        public void raiseChatBoxMessage(String text) { ChatBoxMessage?.Invoke(this, new ChatTextInterceptEventArgs(text)); }

        public Boolean raiseCommandLineText(String text)
        {
            ChatParserInterceptEventArgs e = new ChatParserInterceptEventArgs(text);
            CommandLineText?.Invoke(this, e);
            return e.Eat;
        }
    }

    public class ChatTextInterceptEventArgs : EventArgs
    {
        public String Text { get; }
        public ChatTextInterceptEventArgs(String text) { Text = text; }
    }

    public class ChatParserInterceptEventArgs : EventArgs
    {
        public String Text { get; }
        public Boolean Eat { get; set; }
        public ChatParserInterceptEventArgs(String text) { Text = text; }
    }
}
