/*
 * Each job run through the program's own entry, on temporary copies of scripts and of the API in
 * Data/Api.cs, with the stand-in engine assembly of stubs/UnityEngine referenced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CSharpUpdater.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The corlib path is fixed and passed to the program as its second argument, so these
        /// tests need a Mono install at this location.
        /// </summary>
        private const string Mscorlib = "/usr/lib/mono/4.5/mscorlib.dll";

        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets a fresh
        /// temporary folder, and Dispose removes it with everything written there.
        /// </summary>
        private readonly string directory = Directory.CreateTempSubdirectory("csharpupdater").FullName;

        /// <summary>
        /// Set by Run to whatever the program printed to standard output, so tests can check its
        /// warnings and notes.
        /// </summary>
        private string output;

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        [Fact]
        public void WrongCallPrintsUsageAndFails()
        {
            var error = new StringWriter();
            Console.SetError(error);
            // One call has no arguments, and the other names a configuration file that is never
            // created; both must return 1.
            Assert.Equal(1, Program.Main(new string[0]));
            Assert.Equal(1, Program.Main(new[] { Path.Combine(directory, "missing.txt") }));
            Assert.Contains("usage:", error.ToString());
        }

        [Fact]
        public void ReplacesTypeAsUsingsRequire()
        {
            var scripts = Run("type Old.Widget -> New.Gadget",
                "using System.Collections.Generic; using Old; class A { List<Widget> all; Panel p; void F() { Widget w = new Widget(); Old.Widget x = Widget.Create(); } }",
                "using Old; using New; class B { Widget w; }",
                "using Old; using New; using Other; class C { Widget w; }",
                "using Old; class D { Panel p; }");

            // Script0 imports only Old, so the new type must be written with its namespace,
            // including as a generic argument and before a static call.
            Assert.Contains("List<New.Gadget> all; Panel p;", scripts[0]);
            Assert.Contains("New.Gadget w = new New.Gadget(); New.Gadget x = New.Gadget.Create();", scripts[0]);
            // Script1 imports New, and New.Gadget is the only Gadget in scope there, so the short
            // name is enough.
            Assert.Contains("class B { Gadget w; }", scripts[1]);
            // Script2 also imports Other, which has its own Gadget, so the name is qualified.
            Assert.Contains("class C { New.Gadget w; }", scripts[2]);
            // Script3 never mentions Widget, so it must not be rewritten at all, and its write
            // time stays the one Run set.
            Assert.Equal(new DateTime(2000, 1, 1), File.GetLastWriteTimeUtc(Path.Combine(directory, "Script3.cs")));
        }

        [Fact]
        public void ReplacesMembers()
        {
            var script = Run(@"
member Old.Widget::size -> Old.Widget::Size
member Old.Widget::Count -> Old.Widget::GetCount()
member Old.Util::Compute(System.Int32) -> New.MathUtil::Compute(System.Int32)
member Old.Util::GetScale() -> New.MathUtil::Scale
member Old.Legacy::* -> New.Modern::*", @"using Old;
class A
{
    void F(Widget w)
    {
        var a = w.size;
        var n = w.Count;
        var r = Util.Compute(2);
        var t = Util.Compute(""2"");
        var s = Util.GetScale();
        var k = Legacy.Value;
        var o = new Widget { size = 1 };
        var c = new Widget { size = 1, Size = 2 };
    }
}")[0];

            Assert.Contains("var a = w.Size;", script);
            Assert.Contains("var n = w.GetCount();", script);
            Assert.Contains("var r = New.MathUtil.Compute(2);", script);
            // Only the Int32 overload is listed in the rules, so the call with a string argument
            // keeps the old type.
            Assert.Contains("var t = Util.Compute(\"2\");", script);
            Assert.Contains("var s = New.MathUtil.Scale;", script);
            Assert.Contains("var k = New.Modern.Value;", script);
            Assert.Contains("new Widget { Size = 1 };", script);
            // When the initializer already sets Size, renaming size would set Size twice, so the
            // old assignment is commented out and its span in the script is reported instead.
            Assert.Contains("new Widget { /*size = 1,*/ Size = 2 };", script);
            Assert.Contains("'size = 1' in '" + Path.Combine(directory, "Script0.cs") + "' (13,30:13,39) has been commented out", output);
        }

        [Fact]
        public void RemovesCallsKeepingArgumentsAndCreatedTargets()
        {
            var script = Run(@"
remove Old.Widget::Refresh(System.Int32,System.String)
remove Old.Widget::Clear()", @"using Old;
class A
{
    void F(Widget w, int n)
    {
        w.Refresh(n, ""x"");
        new Widget().Refresh(1, ""y"");
        if (n > 0) w.Refresh(2, ""z"");
        w.Clear();
        w.Draw(1, ""s"", true);
    }
}")[0];

            Assert.Contains("var Refresh_6_19 = n; var Refresh_6_22 = \"x\";", script);
            // A target that is created in the call is kept as a variable too, named after the
            // column where "new" starts.
            Assert.Contains("var Refresh_7_9 = new Widget(); var Refresh_7_30 = 1; var Refresh_7_33 = \"y\";", script);
            // The removed call is the body of an if, so its replacement statements are wrapped in
            // braces.
            Assert.Contains("if (n > 0) {var Refresh_8_30 = 2; var Refresh_8_33 = \"z\";}", script);
            // Clear() has no arguments, so only an empty statement stays; Run collapses its 8
            // spaces of indentation to one.
            Assert.Contains("\n ;\n", script);
            Assert.Contains("w.Draw(1, \"s\", true);", script);
        }

        [Fact]
        public void RetargetsCallOntoItsArgument()
        {
            var script = Run("retarget Old.Widget::AttachTo(Old.Panel) -> Old.Panel::Attach(Old.Widget) 0", @"using System;
using Old;
class A
{
    Widget GetWidget() { return null; }
    void F(Widget w, Panel p, Panel[] panels, Action<Panel> h)
    {
        w.AttachTo(p);
        GetWidget().AttachTo(panels[0]);
        h = w.AttachTo;
    }
}")[0];

            // The trailing 0 in the rule picks which argument becomes the new receiver, and the
            // old receiver takes its place as the argument.
            Assert.Contains("p.Attach(w);", script);
            Assert.Contains("panels[0].Attach(GetWidget());", script);
            // A method group is not a call, so it is left as written and a warning is printed
            // instead.
            Assert.Contains("h = w.AttachTo;", script);
            Assert.Contains("Warning: " + Path.Combine(directory, "Script0.cs") + " (10,15): 'w.AttachTo' is not a call and cannot be retargeted (Old.Widget::AttachTo(Old.Panel) -> Old.Panel::Attach(Old.Widget))", output);
        }

        [Fact]
        public void DropsArgumentsThatMethodNoLongerTakes()
        {
            var script = Run(@"
signature Old.Widget::Draw(System.Int32,System.String,System.Boolean) 1
signature Old.Widget::Paint(System.Int32,System.String,System.Boolean) 1,2
signature Old.Widget::Draw2(System.String) 0", @"using System;
using Old;
class A
{
    static string Name() { return null; }
    void F(Widget w, bool ok, Action<int, string, bool> d)
    {
        w.Draw(1, ""s"", true);
        w.Draw(1, Name(), true);
        if (ok) w.Draw(1, Name(), true);
        w.Paint(1, ""s"", true);
        w.Draw2(Name());
        d = w.Draw;
    }
    Action e = () => new Widget().Draw(1, ""s"", true);
}")[0];

            // Columns are counted in the script; the string literal is dropped outright, while
            // Name() may have effects, so it is kept in a variable placed before the call.
            Assert.Contains("w.Draw(1, true);\n var Draw_9_19 = Name(); w.Draw(1, true);", script);
            // The single statement under the if becomes a block, so that the hoisted variable
            // stays inside the condition.
            Assert.Contains("if (ok) { var Draw_10_27 = Name(); w.Draw(1, true); }", script);
            // The list 1,2 drops both of those argument positions, leaving only the first.
            Assert.Contains("w.Paint(1);", script);
            Assert.Contains("var Draw2_12_17 = Name(); w.Draw2();", script);
            // Neither the delegate assignment nor the call in the field's lambda has a statement
            // to hoist into, so both stay unchanged and only an Info line is printed.
            Assert.Contains("d = w.Draw;", script);
            Assert.Contains("Info: " + Path.Combine(directory, "Script0.cs") + " (13, 13): delegates to method", output);
            Assert.Contains("Action e = () => new Widget().Draw(1, \"s\", true);", script);
            Assert.Contains("Info: " + Path.Combine(directory, "Script0.cs") + " (15, 22): call to method 'Draw' outside of a statement", output);
        }

        [Fact]
        public void TurnsComponentAddedByNameIntoTypedCall()
        {
            var scripts = Run(@"
addcomponent UnityEngine.GameObject::AddComponent(System.String)
addcomponent UnityEngine.Component::AddComponent(System.String)",
                "using UnityEngine; class A { void F(GameObject go, string name) { go.AddComponent(\"Rigidbody\"); go.AddComponent(name); go.AddComponent(\"NoSuchType\"); } }",
                "class B : UnityEngine.Component { void F(UnityEngine.GameObject go, string name) { go.AddComponent(\"Rigidbody\"); AddComponent(name); } }");
            var helper = "UnityEngine.ScriptUpdating.RuntimeHelper.AddComponent(";

            // Script0 imports UnityEngine, so a string literal naming a known type becomes the
            // generic call with the short name.
            Assert.Contains("go.AddComponent<Rigidbody>();", scripts[0]);
            // A name held in a variable can't be known before the program runs, so the call goes
            // to the runtime helper, along with the receiver and the call's position in the
            // script.
            Assert.Contains(helper + "go, \"" + Path.Combine(directory, "Script0.cs") + " (1,97)\", name);", scripts[0]);
            Assert.Contains(helper + "go, \"" + Path.Combine(directory, "Script0.cs") + " (1,120)\", \"NoSuchType\");", scripts[0]);
            // Script1 has no using for UnityEngine, so the type argument is qualified.
            Assert.Contains("go.AddComponent<UnityEngine.Rigidbody>();", scripts[1]);
            // The call inside a Component subclass has no receiver, so the helper is given this.
            Assert.Contains(helper + "this, \"" + Path.Combine(directory, "Script1.cs") + " (1,114)\", name);", scripts[1]);
        }

        [Fact]
        public void WarnsOfUnresolvedCallsButNotOfUpgradableOnes()
        {
            Run("", @"using System;
using Old;
class A
{
    void F(Widget w, Panel p, UnityEngine.GameObject go, EventHandler e)
    {
        w.Draw(""wrong"");
        p.oldWidget.Draw(""wrong"");
        w.Draw(go.noSuchMember);
        e = w.OnClick;
        var l = System.Collections.Generic.List<int>.ReferenceEquals(1);
    }
}");
            var script = Path.Combine(directory, "Script0.cs");

            Assert.Contains("Warning: " + script + " (7, 9) Could not find the best candidate for 'w.Draw(System.String)' expression (Error: ", output);
            Assert.Contains("Warning: " + script + " (10, 13) Invalid delegate type", output);
            Assert.Contains("Warning: " + script + " (11, 17) Could not find the best candidate for 'System.Collections.Generic.List<int>.ReferenceEquals(System.Int32)'", output);
            // Exactly the three warnings above are expected; the call through the obsolete
            // upgradable field and the call with go.noSuchMember produce none.
            Assert.Equal(3, output.Split('\n').Count(line => line.StartsWith("Warning:")));
        }

        /// <summary>
        /// Runs the program on the scripts and gives each one's text afterwards, every run of spaces
        /// made one. The scripts are dated 2000-01-01, so that a test can tell one that is not written.
        /// </summary>
        private string[] Run(string configuration, params string[] scripts)
        {
            // The order of the arguments is configuration, corlib, engine assembly, API source,
            // then scripts; the Skip(4) at the end depends on it.
            var arguments = new List<string> { Path.Combine(directory, "updates.txt"), Mscorlib, UnityEngineAssembly(), Path.Combine(directory, "Api.cs") };
            File.WriteAllText(arguments[0], configuration);
            // The API source is read from the test's build output, so Data/Api.cs must be copied
            // there on build.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "Api.cs"), arguments[3]);
            for (var i = 0; i < scripts.Length; i++)
            {
                var path = Path.Combine(directory, "Script" + i + ".cs");
                File.WriteAllText(path, scripts[i]);
                File.SetLastWriteTimeUtc(path, new DateTime(2000, 1, 1));
                arguments.Add(path);
            }

            var console = new StringWriter();
            var standardOutput = Console.Out;
            // Standard output is captured so that tests can read the program's messages, and the
            // finally block puts the console back even when Main throws or the assert fails.
            Console.SetOut(console);
            try
            {
                Assert.Equal(0, Program.Main(arguments.ToArray()));
            }
            finally
            {
                Console.SetOut(standardOutput);
            }
            output = console.ToString();
            // Only spaces are collapsed, not newlines, so expected text in the tests uses single
            // spaces but keeps its line breaks.
            return arguments.Skip(4).Select(path => Regex.Replace(File.ReadAllText(path), " +", " ")).ToArray();
        }

        private static string UnityEngineAssembly()
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binaries' folder to the first folder that holds the solution
            // file.
            while (!File.Exists(Path.Combine(root.FullName, "CSharpUpdater.slnx")))
                root = root.Parent;
            // Takes the first UnityEngine.dll found anywhere under the bin folder, whatever the
            // build configuration.
            return Directory.GetFiles(Path.Combine(root.FullName, "stubs", "UnityEngine", "bin"), "UnityEngine.dll", SearchOption.AllDirectories).First();
        }
    }
}
