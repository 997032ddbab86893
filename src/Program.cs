/*
 * The command-line start: reads the configuration, parses the C# files into one compilation with
 * the assemblies they compile against, runs the visitors over each file and writes back the files
 * that they changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APIUpdater.Framework.Log;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.Editor;
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpUpdater
{
    public static class Program
    {
        /// <summary>
        /// Returns 1 with the usage line when there are no arguments or any named file is missing,
        /// else 0 once every script is processed.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0 || !args.All(File.Exists))
            {
                Console.Error.WriteLine("usage: CSharpUpdater <configuration file> [<assembly.dll> | <script.cs>]...");
                return 1;
            }

            var configuration = new ConfigurationFile(args[0]);
            // Arguments are told apart by extension only: other files must exist but are otherwise
            // ignored.
            var scripts = args.Skip(1).Where(a => a.EndsWith(".cs")).ToList();
            var texts = scripts.Select(File.ReadAllText).ToList();
            // Texts are read once and kept, so the parsed trees and the documents the edits are
            // applied to use the same original text.
            var syntaxTrees = scripts.Select((f, i) => new CSharpParser().Parse(texts[i], f)).ToList();
            var assemblies = args.Skip(1).Where(a => a.EndsWith(".dll")).Select(a => new CecilLoader().LoadAssemblyFile(a));
            var files = syntaxTrees.Select(t => t.ToTypeSystem()).ToList();
            // All scripts share one compilation, so a type declared in one file resolves in the
            // visitors of another.
            var compilation = new CSharpProjectContent()
                .AddOrUpdateFiles(files)
                .AddAssemblyReferences(assemblies)
                .CreateCompilation();

            for (var i = 0; i < syntaxTrees.Count; i++)
            {
                var syntaxTree = syntaxTrees[i];
                var resolver = new CSharpAstResolver(compilation, syntaxTree, files[i]);
                var context = new CSharpUpdateContext(resolver, configuration) { Listener = new ConsoleListener() };
                // The six visitors run in this order on the one tree and record into the same
                // context's collector, so their edits are applied together afterwards.
                syntaxTree.AcceptVisitor(new TypeReferenceReplacer(context));
                syntaxTree.AcceptVisitor(new MemberReferenceReplacer(context));
                syntaxTree.AcceptVisitor(new MethodRetargeter(context));
                syntaxTree.AcceptVisitor(new MemberReferenceRemover(context));
                syntaxTree.AcceptVisitor(new MethodSignatureChanger(context));
                syntaxTree.AcceptVisitor(new StringBasedAddComponentReplacer(context));

                // A file is rewritten only when some visitor collected an update, and the edits
                // are applied to the text as read, not to the tree.
                if (context.Collector.Count > 0)
                {
                    var document = new CSharpDocument(new ReadOnlyDocument(texts[i]));
                    File.WriteAllText(syntaxTree.FileName, context.Collector.ApplyTo(document));
                }
                Console.WriteLine("{0}: {1} updates", syntaxTree.FileName, context.Collector.Count);
            }
            return 0;
        }

        /// <summary>
        /// Prints each line once: every visitor that resolves a node logs what it finds there.
        /// </summary>
        private class ConsoleListener : IAPIUpdaterListener
        {
            /// <summary>
            /// A new listener is made for each file, so duplicate lines are dropped only within one
            /// file.
            /// </summary>
            private readonly HashSet<string> printed = new HashSet<string>();

            public void Log(LogLevel level, string format, params object[] args)
            {
                // The level prefix is part of the key, so the same text at Info and at Warning
                // prints twice.
                var line = level + ": " + string.Format(format, args);
                if (printed.Add(line))
                    Console.WriteLine(line);
            }
        }
    }
}
