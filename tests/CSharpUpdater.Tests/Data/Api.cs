// The old and new API that the tests' scripts, and the README's example, compile against.
using System;

namespace Old
{
    public class Widget
    {
        /// <summary>
        /// The lowercase field and the property differ only in case, so a member rule can map one
        /// onto the other within a single type.
        /// </summary>
        public int size;
        public int Size { get; set; }
        public int Count { get { return 0; } }
        public int GetCount() { return 0; }
        public static Widget Create() { return new Widget(); }
        public void Refresh(int times, string reason) { }
        public void Clear() { }
        public void AttachTo(Panel panel) { }
        public void Draw(int x, string label, bool visible) { }
        public void Draw2(string label) { }
        public void Paint(int x, string label, bool visible) { }
        /// <summary>
        /// Two overloads share this name, and only the (object, EventArgs) one has the shape of an
        /// EventHandler.
        /// </summary>
        public void OnClick(object sender, EventArgs e) { }
        public void OnClick(int times) { }
    }

    public class Panel
    {
        /// <summary>
        /// The message carries the "(UnityUpgradable)" marker with error set to true, and the tests
        /// expect no warning for a call reached through this field.
        /// </summary>
        [Obsolete("Use a widget of your own (UnityUpgradable)", true)]
        public Widget oldWidget;
        public void Attach(Widget widget) { }
    }

    public static class Util
    {
        public static int Compute(int x) { return x; }
        /// <summary>
        /// A second Compute overload, so a rule naming Compute(System.Int32) must leave a call with
        /// a string argument alone.
        /// </summary>
        public static int Compute(string x) { return 0; }
        public static float GetScale() { return 1; }
    }

    public static class Legacy
    {
        public static int Value;
    }
}

namespace New
{
    public class Gadget
    {
        public static Gadget Create() { return new Gadget(); }
    }

    public static class MathUtil
    {
        public static int Compute(int x) { return x; }
        public static float Scale { get { return 1; } }
    }

    public static class Modern
    {
        public static int Value;
    }
}

namespace Other
{
    /// <summary>
    /// A second Gadget, so the short name becomes ambiguous wherever both New and Other are
    /// imported.
    /// </summary>
    public class Gadget
    {
    }
}
