// Stand-in for the MetaViewWrappers view library: builds the controls from the view XML, with only the members this plugin calls, plus the player's side that a test or the example drives.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Decal.Adapter.Wrappers;

namespace MyClasses.MetaViewWrappers
{
    public static class ViewSystemSelector
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IView CreateViewResource(PluginHost host, String resourcePath)
        {
            XDocument doc;
            using (Stream s = Assembly.GetCallingAssembly().GetManifestResourceStream(resourcePath) ?? throw new ArgumentException("No resource " + resourcePath))
            {
                doc = XDocument.Load(s);
            }

            View view = new View();
            foreach (XElement e in doc.Descendants("control"))
            {
                String name = (String)e.Attribute("name");
                if (null == name) { continue; }
                String text = (String)e.Attribute("text");
                String progid = (String)e.Attribute("progid");
                switch (progid)
                {
                    case "DecalControls.Choice": view.controls.Add(new Combo(name)); break;
                    case "DecalControls.PushButton": view.controls.Add(new Button(name)); break;
                    case "DecalControls.StaticText": view.controls.Add(new StaticText(name) { Text = text }); break;
                    case "DecalControls.Edit": view.controls.Add(new TextBox(name) { Text = text }); break;
                    case "DecalControls.Checkbox": view.controls.Add(new CheckBox(name) { Text = text }); break;
                    case "DecalControls.List": view.controls.Add(new ListBox(name, e.Elements("column").Count())); break;
                    case "DecalControls.Notebook": view.controls.Add(new Notebook(name)); break;
                    default: throw new NotSupportedException("Unknown progid " + progid + " of control " + name);
                }
            }
            host.view = view;
            return view;
        }
    }

    public interface IControl
    {
        String Name { get; }
    }

    public interface IView : IDisposable
    {
        IControl this[String name] { get; }
    }

    public interface ICombo : IControl
    {
        void Clear();
        void Add(String text);
        void Add(String text, Object data);
        int Count { get; }
        int Selected { get; set; }
        IReadOnlyList<String> Text { get; }
        IReadOnlyList<Object> Data { get; }
        event EventHandler<MVIndexChangeEventArgs> Change;
    }

    public interface IButton : IControl
    {
        event EventHandler Hit;
    }

    public interface IStaticText : IControl
    {
        String Text { get; set; }
    }

    public interface ITextBox : IControl
    {
        String Text { get; set; }
        event EventHandler<MVTextBoxEndEventArgs> End;
    }

    public interface ICheckBox : IControl
    {
        Boolean Checked { get; set; }
        event EventHandler<MVCheckBoxChangeEventArgs> Change;
    }

    public interface IList : IControl
    {
        void Clear();
        IListRow AddRow();
        IListRow this[int row] { get; }
        int RowCount { get; }
        void RemoveRow(int row);
        event EventHandler<MVListSelectEventArgs> Selected;
    }

    public interface IListRow
    {
        IListCell this[int column] { get; }
    }

    public interface IListCell
    {
        Object this[int subValue] { get; set; }
        Color Color { get; set; }
    }

    public interface INotebook : IControl { }

    public class View : IView
    {
        public readonly List<IControl> controls = new List<IControl>();
        public Boolean disposed;

        public IControl this[String name]
        {
            get { return controls.Find(c => name == c.Name) ?? throw new KeyNotFoundException("No control " + name); }
        }

        /// <summary>
        /// Dispose only sets a flag in this stub, while the real view closes its window and
        /// releases its controls.
        /// </summary>
        public void Dispose() { disposed = true; }
    }

    public abstract class Control : IControl
    {
        public String Name { get; }
        protected Control(String name) { Name = name; }
    }

    public class Combo : Control, ICombo
    {
        private readonly List<String> text = new List<String>();
        private readonly List<Object> data = new List<Object>();
        public Combo(String name) : base(name) { Selected = -1; }
        public int Count { get { return text.Count; } }
        public int Selected { get; set; }
        public IReadOnlyList<String> Text { get { return text; } }
        public IReadOnlyList<Object> Data { get { return data; } }
        public event EventHandler<MVIndexChangeEventArgs> Change;

        public void Clear()
        {
            text.Clear();
            data.Clear();
            Selected = -1;
        }

        public void Add(String text) { Add(text, null); }

        public void Add(String text, Object data)
        {
            this.text.Add(text);
            this.data.Add(data);
        }

        public void select(int index)
        {
            Selected = index;
            Change?.Invoke(this, new MVIndexChangeEventArgs(index));
        }
    }

    public class Button : Control, IButton
    {
        public Button(String name) : base(name) { }
        public event EventHandler Hit;
        public void click() { Hit?.Invoke(this, EventArgs.Empty); }
    }

    public class StaticText : Control, IStaticText
    {
        public StaticText(String name) : base(name) { }
        public String Text { get; set; }
    }

    public class TextBox : Control, ITextBox
    {
        public TextBox(String name) : base(name) { }
        public String Text { get; set; }
        public event EventHandler<MVTextBoxEndEventArgs> End;

        public void type(String text)
        {
            Text = text;
            End?.Invoke(this, new MVTextBoxEndEventArgs());
        }
    }

    public class CheckBox : Control, ICheckBox
    {
        public CheckBox(String name) : base(name) { }
        public String Text { get; set; }
        public Boolean Checked { get; set; }
        public event EventHandler<MVCheckBoxChangeEventArgs> Change;

        public void check(Boolean on)
        {
            Checked = on;
            Change?.Invoke(this, new MVCheckBoxChangeEventArgs(on));
        }
    }

    public class ListBox : Control, IList
    {
        public readonly int columns;
        private readonly List<ListRow> rows = new List<ListRow>();
        public ListBox(String name, int columns) : base(name) { this.columns = columns; }
        public IListRow this[int row] { get { return rows[row]; } }
        public int RowCount { get { return rows.Count; } }
        public event EventHandler<MVListSelectEventArgs> Selected;
        public void Clear() { rows.Clear(); }
        public void RemoveRow(int row) { rows.RemoveAt(row); }

        public IListRow AddRow()
        {
            ListRow row = new ListRow(columns);
            rows.Add(row);
            return row;
        }

        public void pick(int row) { Selected?.Invoke(this, new MVListSelectEventArgs(row)); }
    }

    public class ListRow : IListRow
    {
        private readonly ListCell[] cells;

        public ListRow(int columns)
        {
            cells = new ListCell[columns];
            for (int i = 0; i < columns; i++) { cells[i] = new ListCell(); }
        }

        public IListCell this[int column] { get { return cells[column]; } }
    }

    public class ListCell : IListCell
    {
        private Object value;
        /// <summary>
        /// Every sub-value index reads and writes one shared slot in this stub, whereas a real list
        /// cell keeps its sub-values apart, such as a cell's text or icon in slot 0 and further
        /// data in slot 1.
        /// </summary>
        public Object this[int subValue] { get { return value; } set { this.value = value; } }
        public Color Color { get; set; } = Color.White;
    }

    public class Notebook : Control, INotebook
    {
        public Notebook(String name) : base(name) { }
    }

    public class MVIndexChangeEventArgs : EventArgs
    {
        public int Index { get; }
        public MVIndexChangeEventArgs(int index) { Index = index; }
    }

    public class MVTextBoxEndEventArgs : EventArgs { }

    public class MVCheckBoxChangeEventArgs : EventArgs
    {
        public Boolean Checked { get; }
        public MVCheckBoxChangeEventArgs(Boolean @checked) { Checked = @checked; }
    }

    public class MVListSelectEventArgs : EventArgs
    {
        public int Row { get; }
        public MVListSelectEventArgs(int row) { Row = row; }
    }
}
