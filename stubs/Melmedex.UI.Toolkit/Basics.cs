// Stands in for the Melmedex UI toolkit, which can't be had: the shared types (colours, drawing
// values, enums, events, application loop, message boxes, file dialogs, clipboard), handed on to
// Windows Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Melmedex.UI.Toolkit.Base;
using SD = System.Drawing;
using WF = System.Windows.Forms;

namespace Melmedex.Utilities
{
    public struct Color
    {
        internal readonly int R, G, B, A;

        public Color(int r, int g, int b) : this(r, g, b, 255) { }

        internal Color(int r, int g, int b, int a)
        {
            R = r; G = g; B = b; A = a;
        }

        /// <summary>Transparent leaves the native colour unset, so the control's own shows.</summary>
        internal SD.Color Native => A == 0 ? SD.Color.Empty : SD.Color.FromArgb(R, G, B);

        public static bool operator ==(Color a, Color b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        public static bool operator !=(Color a, Color b) => !(a == b);
        public override bool Equals(object obj) => obj is Color c && c == this;
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
    }

    public static class Palette
    {
        public static readonly Color Red = new Color(255, 0, 0);
        public static readonly Color ForestGreen = new Color(34, 139, 34);
        public static readonly Color WhiteSmoke = new Color(245, 245, 245);
        public static readonly Color Transparent = new Color(0, 0, 0, 0);
    }
}

namespace Melmedex.UI.Toolkit.Drawing
{
    public struct Size
    {
        public Size(int width, int height)
        {
            Width = width; Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        internal SD.Size Native => new SD.Size(Width, Height);
    }

    public struct Point
    {
        public Point(int x, int y)
        {
            X = x; Y = y;
        }

        public int X { get; }
        public int Y { get; }
        internal SD.Point Native => new SD.Point(X, Y);
    }

    public struct Rectangle
    {
        internal Rectangle(int x, int y, int width, int height)
        {
            X = x; Y = y; Width = width; Height = height;
        }

        public int X { get; }
        public int Y { get; }
        public int Width { get; }
        public int Height { get; }
        public bool Contains(Point p) => p.X >= X && p.X < X + Width && p.Y >= Y && p.Y < Y + Height;
    }

    public enum FontStyle { Regular = 0, Bold = 1 }

    public class Font
    {
        internal readonly SD.Font Native;

        public Font(string familyName, float size) : this(familyName, size, FontStyle.Regular) { }
        public Font(string familyName, float size, FontStyle style) : this(new SD.Font(familyName, size, (SD.FontStyle)style)) { }
        internal Font(SD.Font native) { Native = native; }

        public string FamilyName => Native.FontFamily.Name;
        public float PointSize => Native.SizeInPoints;
    }

    public class Icon
    {
        internal readonly SD.Icon Native;

        /// <summary>Reads any image file (the code passes PNGs); a file that can't be read gives no icon.</summary>
        public Icon(string path)
        {
            try
            {
                using (var bitmap = new SD.Bitmap(path))
                {
                    Native = SD.Icon.FromHandle(bitmap.GetHicon());
                }
            }
            catch (Exception) { }
        }
    }
}

namespace Melmedex.UI.Toolkit.Base
{
    /// <summary>
    /// Base of every toolkit object that wraps a Windows Forms object, with the way back from the
    /// native object to its wrapper (by reference, never by Equals or GetHashCode).
    /// </summary>
    public abstract class NativeWrapper
    {
        static readonly ConditionalWeakTable<object, NativeWrapper> owners = new ConditionalWeakTable<object, NativeWrapper>();
        internal readonly object NativeObject;

        internal NativeWrapper(object native)
        {
            NativeObject = native;
            owners.Add(native, this);
        }

        internal static T Of<T>(object native) where T : class =>
            native != null && owners.TryGetValue(native, out NativeWrapper owner) ? owner as T : native as T;

        internal static object NativeOf(object item) => item is NativeWrapper w ? w.NativeObject : item;
    }

    /// <summary>A live view of a native collection that hands out the toolkit objects.</summary>
    public class NativeList<T> : IEnumerable<T> where T : class
    {
        internal readonly IList N;

        internal NativeList(IList native) { N = native; }

        public int Count => N.Count;
        public T this[int index] => NativeWrapper.Of<T>(N[index]);
        public void Add(T item) => UIThread.Do(() => N.Add(NativeWrapper.NativeOf(item)));
        public void Insert(int index, T item) => UIThread.Do(() => N.Insert(index, NativeWrapper.NativeOf(item)));
        public void Remove(T item) => UIThread.Do(() => N.Remove(NativeWrapper.NativeOf(item)));
        public void RemoveAt(int index) => UIThread.Do(() => N.RemoveAt(index));
        public void Clear() => UIThread.Do(N.Clear);
        public int IndexOf(T item) => N.IndexOf(NativeWrapper.NativeOf(item));
        public bool Contains(T item) => N.Contains(NativeWrapper.NativeOf(item));
        public IEnumerator<T> GetEnumerator() => N.Cast<object>().Select(NativeWrapper.Of<T>).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Runs calls from other threads on the UI thread recorded by Application.Initialize.</summary>
    internal static class UIThread
    {
        static Thread thread;
        static WF.Control marshal;

        internal static void Init()
        {
            thread = Thread.CurrentThread;
            marshal = new WF.Control();
            marshal.CreateControl();
            IntPtr handle = marshal.Handle;
        }

        internal static bool Required => marshal != null && Thread.CurrentThread != thread;
        internal static object Invoke(Delegate method, object[] args) => Required ? marshal.Invoke(method, args) : method.DynamicInvoke(args);
        internal static T Get<T>(Func<T> f) => Required ? (T)marshal.Invoke(f) : f();

        internal static void Do(Action a)
        {
            if (Required) marshal.Invoke(a); else a();
        }

        /// <summary>Runs the action after the current call has returned (at once before Initialize).</summary>
        internal static void Post(Action a)
        {
            if (marshal != null) marshal.BeginInvoke(a); else a();
        }

        internal static void Dispose() => marshal?.Dispose();
    }
}

namespace Melmedex.UI.Toolkit
{
    using Drawing;

    public static class Application
    {
        public static void Initialize()
        {
            WF.Application.EnableVisualStyles();
            UIThread.Init();
        }

        public static void Run() => WF.Application.Run();
        public static void Quit() => UIThread.Post(WF.Application.ExitThread);
        public static void Dispose() => UIThread.Dispose();
    }

    public class EventArgs : System.EventArgs { }
    public delegate void EventDelegate(object sender, EventArgs args);

    [Flags]
    public enum Keys
    {
        Enter = 13, Escape = 27, Up = 38, Down = 40, D0 = 48, B = 66, D = 68, H = 72, N = 78, P = 80, Q = 81, R = 82, S = 83,
        T = 84, U = 85, W = 87, Add = 107, Subtract = 109, Shift = 0x10000, Control = 0x20000
    }

    public static class Modifiers
    {
        public const Keys Control = Keys.Control;
    }

    public enum MouseButton { None, Left, Right, Middle }

    public class KeyEventArgs : EventArgs
    {
        internal KeyEventArgs(WF.KeyEventArgs e)
        {
            KeyCode = (Keys)e.KeyCode;
            KeyValue = e.KeyValue;
        }

        public Keys KeyCode { get; }
        public int KeyValue { get; }
    }

    public delegate void KeyEventDelegate(object sender, KeyEventArgs args);

    public class MouseEventArgs : EventArgs
    {
        internal MouseEventArgs(WF.Control control, WF.MouseEventArgs e)
        {
            Button = e.Button == WF.MouseButtons.Left ? MouseButton.Left : e.Button == WF.MouseButtons.Right ? MouseButton.Right
                : e.Button == WF.MouseButtons.Middle ? MouseButton.Middle : MouseButton.None;
            Delta = e.Delta;
            Location = new Point(e.X, e.Y);
            SD.Point global = control.PointToScreen(e.Location);
            GlobalLocation = new Point(global.X, global.Y);
            Modifiers = (Keys)WF.Control.ModifierKeys;
        }

        public MouseButton Button { get; }
        public int Delta { get; }
        public Point Location { get; }
        public Point GlobalLocation { get; }
        public Keys Modifiers { get; }
    }

    public delegate void MouseEventDelegate(object sender, MouseEventArgs args);

    public class SizeChangedEventArgs : EventArgs
    {
        internal SizeChangedEventArgs(int height) { Height = height; }
        public int Height { get; }
    }

    public delegate void SizeChangedEventDelegate(object sender, SizeChangedEventArgs args);

    public enum DialogResult { None = 0, OK = 1, Ok = 1, Cancel = 2, Yes = 6, No = 7 }
    public enum MessageBoxButtons { OK = 0, YesNoCancel = 3, YesNo = 4 }
    public enum MessageBoxType { Error = 16, Question = 32, Warning = 48, Information = 64, Informational = 64 }

    public static class MessageBox
    {
        public static DialogResult Show(Window owner, string text, string caption, MessageBoxType type) =>
            Show(owner, text, caption, type, MessageBoxButtons.OK);

        public static DialogResult Show(Window owner, string text, string caption, MessageBoxType type, MessageBoxButtons buttons) =>
            UIThread.Get(() => (DialogResult)WF.MessageBox.Show(owner?.Native, text, caption, (WF.MessageBoxButtons)buttons, (WF.MessageBoxIcon)type));
    }

    public static class FolderBrowserDialog
    {
        public static DialogResult ShowFolderBrowserDialog(Window owner, string initialPath, out string selectedPath)
        {
            using (var dialog = new WF.FolderBrowserDialog { SelectedPath = initialPath })
            {
                DialogResult result = UIThread.Get(() => (DialogResult)dialog.ShowDialog(owner?.Native));
                selectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }

    public static class FileDialog
    {
        public static DialogResult ShowFileDialog(Window owner, bool save, string filter, string initialDirectory, int initialFilterIndex,
            out string path, out int filterIndex, string title, string defaultFileName, bool overwritePrompt)
        {
            using (WF.FileDialog dialog = save ? new WF.SaveFileDialog { OverwritePrompt = overwritePrompt } : (WF.FileDialog)new WF.OpenFileDialog())
            {
                dialog.Title = title;
                dialog.FileName = defaultFileName;
                if (filter != null) dialog.Filter = filter;
                if (initialDirectory != null) dialog.InitialDirectory = initialDirectory;
                DialogResult result = UIThread.Get(() => (DialogResult)dialog.ShowDialog(owner?.Native));
                path = dialog.FileName;
                // In this stub initialFilterIndex never reaches the dialog, and filterIndex always
                // comes back 0 whichever filter was picked; the Windows Forms dialog itself keeps
                // the chosen filter in its FilterIndex, counted from 1.
                filterIndex = 0;
                return result;
            }
        }
    }

    public class DataObject
    {
        internal string Text;
        public void SetText(string text) { Text = text; }
    }

    public static class Clipboard
    {
        public static void SetDataObject(DataObject data) => UIThread.Do(() =>
        {
            // Null or empty text leaves the clipboard as it was, with no error, in this stub;
            // Windows Forms' Clipboard.SetText throws on null or empty text.
            if (!string.IsNullOrEmpty(data.Text)) WF.Clipboard.SetText(data.Text);
        });
    }

    /// <summary>Page-script bridge events: nothing raises them, as the browser stand-in runs no script.</summary>
    public class DataObjectInvokeEventArgs : EventArgs { }
    public delegate void DataObjectInvokeEventDelegate(object sender, DataObjectInvokeEventArgs args);

    public class Cursor
    {
        readonly WF.Cursor native;

        internal Cursor(WF.Cursor native) { this.native = native; }

        public static Cursor Current
        {
            set { UIThread.Do(() => WF.Cursor.Current = value.native); }
        }
    }

    public static class Cursors
    {
        public static Cursor Wait => new Cursor(WF.Cursors.WaitCursor);
        public static Cursor Default => new Cursor(WF.Cursors.Default);
    }

    public class Image
    {
        internal readonly SD.Image Native;

        Image(SD.Image native) { Native = native; }

        /// <summary>Copies the stream first, as the callers close it straight after.</summary>
        public static Image FromStream(Stream stream)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            return new Image(new SD.Bitmap(copy));
        }
    }
}
