/*
 * Checks the connector UI's command-line handling, the flattening of linked documents and one
 * merge step of the workflow wizard, all without WPF. CommandlineParser is given an argument array
 * whose first slot is the program name, followed by a mode keyword and an optional request file.
 * The example request is a JSON file copied next to the test binaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using DE.Zalritec.Torderel.ConnectorUI.Model;
using DE.Zalritec.Torderel.ConnectorUI.Tools;
using DE.Zalritec.Torderel.ConnectorUI.ViewModel;
using DE.Zalritec.Torderel.TorderelLib.Models;
using Xunit;

namespace Torderel.Tests
{
    public class ConnectorUITests
    {
        // The example request shipped with the program, copied next to the tests.
        private static readonly string Example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "workflow-request.json");

        [Theory]
        [InlineData("/config", null, "CONFIGURATION", true)]
        [InlineData("/WORKFLOW", "example", "WORKFLOW", true)]
        [InlineData("/signature", "example", "SIGNATURE", true)]
        [InlineData("/signature", "missing.json", "UNKNOWN", false)]
        [InlineData("/print", "example", "UNKNOWN", false)]
        [InlineData("/config", "example", "UNKNOWN", false)]
        public void CommandLineSelectsMode(string keyword, string file, string mode, bool valid)
        {
            // Index 0 takes the program name, so the keyword and the file follow it as they would
            // on a real command line.
            var args = file == null ? new[] { "exe", keyword } : new[] { "exe", keyword, file == "example" ? Example : file };
            var parser = new CommandlineParser(args);

            // Keywords are matched in any case, since "/WORKFLOW" selects WORKFLOW. An unknown
            // keyword, a missing file or a file given to /config all give UNKNOWN and an invalid
            // result.
            Assert.Equal(mode, parser.Mode.ToString());
            Assert.Equal(valid, parser.IsValid);
            if (file == "missing.json")
                Assert.EndsWith("missing.json not found", parser.Message);
        }

        [Fact]
        public void RequestFileIsRead()
        {
            var request = new CommandlineParser(new[] { "exe", "/workflow", Example }).ParseCommandlineRequest();

            Assert.Equal("1.2", request.meta_data.version);
            var item = Assert.Single(request.selection);
            Assert.Equal("d-1", item.document_id);
            Assert.Null(item.structure_id);
        }

        [Fact]
        public void RequestWithoutDocumentsOrFileIsRefused()
        {
            var empty = Path.GetTempFileName();
            File.WriteAllText(empty, "{\"meta_data\":{\"version\":\"1.2\"},\"selection\":[]}");
            try
            {
                // An empty selection is refused on parsing with a German message; /config with no
                // file is refused with "No file provided".
                Assert.Equal("Kein Dokument übergeben", Assert.Throws<Exception>(() => new CommandlineParser(new[] { "exe", "/signature", empty }).ParseCommandlineRequest()).Message);
            }
            finally
            {
                File.Delete(empty);
            }
            Assert.Equal("No file provided", Assert.Throws<Exception>(() => new CommandlineParser(new[] { "exe", "/config" }).ParseCommandlineRequest()).Message);
        }

        [Fact]
        public void FlattenLinksTakesTheLinkedDocumentOnlyWhenComplete()
        {
            // Only the first document's linked info is complete (Id, structure item and file id);
            // the second one has only an Id.
            var linked = new DocumentInfo { Id = "a", StructureItemId = "1", DocumentFileId = "f1", LinkedDocumentInfo = new LinkedDocumentInfo { Id = "b", StructureItemId = "2", DocumentFileId = "f2" } };
            var partial = new DocumentInfo { Id = "a", StructureItemId = "1", LinkedDocumentInfo = new LinkedDocumentInfo { Id = "b" } };

            DocumentInfoTools.FlattenLinks(linked);
            DocumentInfoTools.FlattenLinks(partial);

            // A complete link replaces all three ids with the linked ones and is then cleared,
            // while the partial link leaves the document unchanged.
            Assert.Equal(new[] { "b", "2", "f2" }, new[] { linked.Id, linked.StructureItemId, linked.DocumentFileId });
            Assert.Null(linked.LinkedDocumentInfo);
            Assert.Equal("a", partial.Id);
            Assert.NotNull(partial.LinkedDocumentInfo);
        }

        // The wizard itself needs WPF; its merge step for one selection item runs without it.
        [Fact]
        public void SelectionItemWithoutDocumentsAddsNoGroup()
        {
            // GetUninitializedObject skips the WPF-bound constructor, and the private method is
            // reached by name through reflection, so renaming it breaks this test.
            var wizard = FormatterServices.GetUninitializedObject(typeof(WorkflowWizardViewModel));
            var groups = new List<TorderelDocumentInfo>();
            typeof(WorkflowWizardViewModel).GetMethod("AddLoadedDocumentsToGroup", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(wizard, new object[] { "d-1", new List<DocumentInfo>(), groups });
            Assert.Empty(groups);
        }
    }
}
