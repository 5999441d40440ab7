/*
 * Checks ScriptChecker against a script that ScriptWriter builds. The text is written into the
 * Scripts folder beside the test binaries, run through the checker's steps, and deleted again. A
 * copy with a required element removed must be refused.
 */
using System;
using System.IO;
using ScriptModule;
using Xunit;

namespace P2PCS.Tests
{
    public class ScriptSchemaTests
    {
        // Scripts are checked against the schema that ships beside the program.
        readonly string scripts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts");

        bool check(string name, string text)
        {
            string file = Path.Combine(scripts, name);
            File.WriteAllText(file, text);
            try
            {
                ScriptChecker checker = new ScriptChecker();
                // OpenFile runs both before PreCheck and before check, and && stops at the first
                // false, so any failing step rejects the script; the finally removes the file even
                // if a step throws.
                return checker.OpenFile(file) && checker.PreCheck(file) && checker.OpenFile(file) && checker.check();
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AcceptsWhatScriptWriterWritesAndRefusesABrokenTask()
        {
            ScriptWriter writer = new ScriptWriter();
            // The script holds a file task, a registry task with one value written as
            // name=type:value, and a task driven by a .reg file with no value list.
            Assert.True(writer.AddFileOper("10.0.0.2:7071", "10.0.0.1:7070", "/a", "/b", "LCopyR", new[] { "x.txt", "*.log" }));
            Assert.True(writer.AddRegOper("10.0.0.2:7071", "10.0.0.1:7070", "HKEY_CURRENT_USER\\Software", "", "LCopyR", new[] { "n=System.String:v" }));
            Assert.True(writer.AddRegOper("10.0.0.2:7071", "10.0.0.1:7070", "", "f.reg", "LMatchR", null));
            Assert.True(check(Guid.NewGuid().ToString("N") + ".xml", writer.getXmlDocString()));

            // Deleting the SDir element from the file task leaves a script the schema must refuse.
            string broken = writer.getXmlDocString().Replace("<SDir>/a</SDir>", "");
            Assert.False(check(Guid.NewGuid().ToString("N") + ".xml", broken));
        }
    }
}
