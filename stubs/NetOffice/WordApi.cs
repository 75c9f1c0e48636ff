// Stand-in for NetOffice.WordApi (the .NET wrapper of Microsoft Word; Word is a host program and is not rebuilt):
// the members the Word export calls, working on real Word files (.docx) through DocumentFormat.OpenXml.
// Documents are kept in memory, the selection is a story (the body or one text box), whole or a bookmark in it;
// Find handles plain text (MatchCase honoured), the clipboard is the application's own; after Quit, as Word's
// process has ended, the application takes no more documents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi.Enums
{
    public enum WdRecoveryType { wdPasteDefault = 0 }
    public enum WdGoToItem { wdGoToPage = 1 }
    public enum WdGoToDirection { wdGoToPrevious = 3 }
    public enum WdSaveOptions { wdDoNotSaveChanges = 0 }
    public enum WdFindWrap { wdFindContinue = 1 }
    public enum WdReplace { wdReplaceAll = 2 }
}

namespace NetOffice.WordApi
{
    public class Application : IDisposable
    {
        internal readonly List<Document> Open = new List<Document>();
        internal Document Active;
        internal List<OpenXmlElement> Clipboard = new List<OpenXmlElement>();
        internal Styles ClipboardStyles;
        private bool quit;

        public Documents Documents => quit ? throw new ObjectDisposedException(nameof(Application)) : new Documents(this);
        public Document ActiveDocument => Active;
        public Selection Selection => Active?.Selection;

        public void Quit()
        {
            foreach (Document document in Open.ToList())
                document.Close();
            quit = true;
        }

        public void Dispose()
        {
            Quit();
        }
    }

    public class Documents
    {
        private readonly Application app;

        internal Documents(Application app)
        {
            this.app = app;
        }

        public Document Open(string fileName)
        {
            MemoryStream stream = new MemoryStream();
            byte[] bytes = File.ReadAllBytes(fileName);
            stream.Write(bytes, 0, bytes.Length);
            // The file is read into a memory stream and the package is opened on that copy, so
            // edits never reach the file on disk and the file is not locked, unlike Word, which
            // keeps the file open with the document.
            return new Document(app, stream, WordprocessingDocument.Open(stream, true));
        }

        public Document Add()
        {
            MemoryStream stream = new MemoryStream();
            WordprocessingDocument package = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document);
            package.AddMainDocumentPart().Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new Body());
            return new Document(app, stream, package);
        }
    }

    public class Document : IDisposable
    {
        internal readonly Application App;
        internal readonly WordprocessingDocument Package;
        internal readonly Selection Selection;
        private readonly MemoryStream stream;

        internal Document(Application app, MemoryStream stream, WordprocessingDocument package)
        {
            App = app;
            this.stream = stream;
            Package = package;
            Selection = new Selection(this);
            app.Open.Add(this);
            app.Active = this;
        }

        internal Body Body => Package.MainDocumentPart.Document.Body;

        public Shapes Shapes => new Shapes(this);

        public void Activate()
        {
            App.Active = this;
        }

        public void SaveAs(string fileName)
        {
            Package.Clone(fileName).Dispose();
        }

        /// <summary>
        /// saveChanges is ignored and nothing is ever saved on close, whereas Word saves when asked
        /// to; closing the same document twice does nothing the second time.
        /// </summary>
        public void Close(object saveChanges = null)
        {
            if (!App.Open.Remove(this))
                return;
            Package.Dispose();
            stream.Dispose();
            if (App.Active == this)
                App.Active = App.Open.LastOrDefault();
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class Shapes : IEnumerable
    {
        private readonly List<Shape> items;

        internal Shapes(Document document)
        {
            // Only text boxes are gathered, each once, since the copy inside an AlternateContent
            // fallback is skipped; Word's Shapes also holds pictures and other floating shapes.
            items = document.Body.Descendants<TextBoxContent>()
                .Where(t => !t.Ancestors<AlternateContentFallback>().Any())
                .Select(t => new Shape(document, t)).ToList();
        }

        public int Count => items.Count;

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>A part that becomes the selection: a story, or a bookmark in it.</summary>
    public abstract class Selectable
    {
        private readonly Selection selection;
        private readonly OpenXmlElement story;
        private readonly BookmarkStart bookmark;

        internal Selectable(Selection selection, OpenXmlElement story, BookmarkStart bookmark)
        {
            this.selection = selection;
            this.story = story;
            this.bookmark = bookmark;
        }

        public void Select()
        {
            selection.Story = story;
            selection.Bookmark = bookmark;
        }
    }

    /// <summary>A text box of the document.</summary>
    public class Shape : Selectable
    {
        internal Shape(Document document, TextBoxContent text) : base(document.Selection, text, null)
        {
        }
    }

    public class Bookmark : Selectable
    {
        internal Bookmark(Selection selection, BookmarkStart start) : base(selection, selection.Story, start)
        {
        }
    }

    public class Selection
    {
        private readonly Document document;
        internal OpenXmlElement Story;
        internal BookmarkStart Bookmark;

        internal Selection(Document document)
        {
            this.document = document;
        }

        internal OpenXmlElement CurrentStory => Story ?? document.Body;
        internal MainDocumentPart Main => document.Package.MainDocumentPart;

        public Find Find => new Find(this);
        public Bookmarks Bookmarks => new Bookmarks(this);
        public InlineShapes InlineShapes => new InlineShapes(this);

        public void WholeStory()
        {
            Bookmark = null;
        }

        public void Copy()
        {
            Application app = document.App;
            app.Clipboard = CurrentStory.ChildElements.Select(e => e.CloneNode(true)).ToList();
            app.ClipboardStyles = (Styles)document.Package.MainDocumentPart.StyleDefinitionsPart?.Styles.CloneNode(true);
        }

        /// <summary>
        /// The recovery type is ignored and the clipboard always goes at the end of the story,
        /// before its section properties, rather than in place of the selection as in Word; a
        /// copied section break is dropped when the story has one, and copied styles are taken only
        /// when the document has none.
        /// </summary>
        public void PasteAndFormat(WdRecoveryType type)
        {
            Application app = document.App;
            OpenXmlElement story = CurrentStory;
            bool hasSection = story.Elements<SectionProperties>().Any();
            foreach (OpenXmlElement element in app.Clipboard)
            {
                if (element is SectionProperties && hasSection)
                    continue;
                OpenXmlElement section = story.Elements<SectionProperties>().FirstOrDefault();
                if (section != null && !(element is SectionProperties))
                    section.InsertBeforeSelf(element.CloneNode(true));
                else
                    story.AppendChild(element.CloneNode(true));
            }
            MainDocumentPart main = document.Package.MainDocumentPart;
            if (app.ClipboardStyles != null && main.StyleDefinitionsPart == null)
                main.AddNewPart<StyleDefinitionsPart>().Styles = (Styles)app.ClipboardStyles.CloneNode(true);
            Bookmark = null;
        }

        /// <summary>
        /// Every argument is ignored: the selection falls back to the whole body and null is
        /// returned, whereas Word moves by the given count of pages and returns a Range.
        /// </summary>
        public object GoTo(WdGoToItem what, WdGoToDirection which, object count)
        {
            Story = null;
            Bookmark = null;
            return null;
        }

        /// <summary>Replaces what the selected bookmark holds with the text.</summary>
        public string Text
        {
            set
            {
                Replace(string.IsNullOrEmpty(value) ? null : new Run(new Text(value) { Space = SpaceProcessingModeValues.Preserve }));
            }
        }

        /// <summary>Puts the run in place of the bookmark's content (or at the end of the story's last paragraph).</summary>
        internal void Replace(Run run)
        {
            // With no bookmark selected, the run is added to the end of the last paragraph rather
            // than replacing the whole story as Word does, so an empty or null text adds nothing.
            if (Bookmark == null)
            {
                Paragraph last = CurrentStory.Descendants<Paragraph>().LastOrDefault() ?? CurrentStory.AppendChild(new Paragraph());
                if (run != null)
                    last.AppendChild(run);
                return;
            }
            string id = Bookmark.Id;
            for (OpenXmlElement next = Bookmark.NextSibling(); next != null && !(next is BookmarkEnd end && end.Id == id);)
            {
                OpenXmlElement following = next.NextSibling();
                next.Remove();
                next = following;
            }
            if (run != null)
                Bookmark.InsertAfterSelf(run);
        }

        /// <summary>The paragraphs of the story, without those of the text boxes it holds.</summary>
        internal IEnumerable<Paragraph> Paragraphs()
        {
            OpenXmlElement story = CurrentStory;
            return story.Descendants<Paragraph>()
                .Where(p => (OpenXmlElement)p.Ancestors<TextBoxContent>().FirstOrDefault() == (story as TextBoxContent)).ToList();
        }
    }

    public class Bookmarks
    {
        private readonly Selection selection;
        private readonly List<BookmarkStart> items;

        internal Bookmarks(Selection selection)
        {
            this.selection = selection;
            // Every bookmark of the current story is listed even while one bookmark is selected,
            // whereas Word lists only those inside the selection.
            items = selection.CurrentStory.Descendants<BookmarkStart>().ToList();
        }

        public int Count => items.Count;

        public bool Exists(string name)
        {
            return items.Any(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public Bookmark this[string name] =>
            new Bookmark(selection, items.First(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase)));
    }

    public class InlineShapes
    {
        private readonly Selection selection;

        internal InlineShapes(Selection selection)
        {
            this.selection = selection;
        }

        /// <summary>Embeds the picture at its own size (96 dpi) in place of the selection.</summary>
        public object AddPicture(string fileName, object linkToFile, object saveWithDocument)
        {
            // linkToFile and saveWithDocument are ignored, so the picture is always embedded; any
            // extension other than .png, .gif and .bmp is stored as JPEG.
            MainDocumentPart main = selection.Main;
            string extension = Path.GetExtension(fileName).ToLowerInvariant();
            PartTypeInfo type = extension == ".png" ? ImagePartType.Png : extension == ".gif" ? ImagePartType.Gif
                : extension == ".bmp" ? ImagePartType.Bmp : ImagePartType.Jpeg;
            ImagePart image = main.AddImagePart(type);
            long cx, cy;
            using (FileStream file = File.OpenRead(fileName))
            using (System.Drawing.Image picture = System.Drawing.Image.FromStream(file))
            {
                // 9525 EMUs per pixel fixes 96 dpi, so a 192-pixel-wide picture gets cx 1828800,
                // which is two inches, whatever resolution the file records; Word sizes the
                // picture by that recorded resolution.
                cx = picture.Width * 9525L;
                cy = picture.Height * 9525L;
                file.Position = 0;
                image.FeedData(file);
            }
            uint id = (uint)(main.Document.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>().Count() + 1);
            string name = Path.GetFileName(fileName).Replace("\"", "");
            selection.Replace(new Run(new Drawing(
                "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"" +
                " xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\"" +
                " xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"" +
                " xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"" +
                " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
                $"<wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\"><wp:extent cx=\"{cx}\" cy=\"{cy}\"/>" +
                $"<wp:docPr id=\"{id}\" name=\"Picture {id}\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                $"<pic:pic><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"{name}\"/><pic:cNvPicPr/></pic:nvPicPr>" +
                $"<pic:blipFill><a:blip r:embed=\"{main.GetIdOfPart(image)}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
                $"<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{cx}\" cy=\"{cy}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>" +
                "</pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>")));
            return null;
        }
    }

    public class Replacement
    {
        public string Text { get; set; } = string.Empty;

        public void ClearFormatting()
        {
        }
    }

    public class Find
    {
        private readonly Selection selection;

        internal Find(Selection selection)
        {
            this.selection = selection;
        }

        public Replacement Replacement { get; } = new Replacement();
        public bool Forward { get; set; } = true;
        public WdFindWrap Wrap { get; set; }
        public bool Format { get; set; }
        public bool MatchCase { get; set; }
        public bool MatchWholeWord { get; set; }
        public bool MatchWildcards { get; set; }
        public bool MatchSoundsLike { get; set; }
        public bool MatchAllWordForms { get; set; }
        public string Text { get; set; } = string.Empty;

        public void ClearFormatting()
        {
        }

        /// <summary>Finds the text in the selection's story; with wdReplaceAll replaces every match. True when found.</summary>
        public bool Execute(object findText, object matchCase, object matchWholeWord, object matchWildcards,
                            object matchSoundsLike, object matchAllWordForms, object forward, object wrap,
                            object format, object replaceWith, object replace)
        {
            string find = Given(findText) ? (string)findText : Text;
            string with = Given(replaceWith) ? (string)replaceWith : Replacement.Text ?? string.Empty;
            StringComparison comparison = (Given(matchCase) ? (bool)matchCase : MatchCase) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            bool all = Given(replace) && (WdReplace)replace == WdReplace.wdReplaceAll;
            if (string.IsNullOrEmpty(find))
                return false;

            int found = 0;
            foreach (Paragraph paragraph in selection.Paragraphs())
            {
                List<Text> texts = paragraph.Descendants<Text>().Where(t => t.Ancestors<Paragraph>().First() == paragraph).ToList();
                int from = 0, index;
                while ((index = string.Concat(texts.Select(t => t.Text)).IndexOf(find, from, comparison)) >= 0)
                {
                    found++;
                    // A match returns true without moving the selection onto it, unlike Word,
                    // which selects the text it finds.
                    if (!all)
                        return true;
                    int end = index + find.Length, offset = 0;
                    bool placed = false;
                    foreach (Text text in texts)
                    {
                        int length = text.Text.Length, s = Math.Max(index, offset), e = Math.Min(end, offset + length);
                        if (s < e)
                        {
                            text.Text = text.Text.Substring(0, s - offset) + (placed ? string.Empty : with) + text.Text.Substring(e - offset);
                            text.Space = SpaceProcessingModeValues.Preserve;
                            placed = true;
                        }
                        offset += length;
                    }
                    from = index + with.Length;
                }
            }
            return found > 0;
        }

        private static bool Given(object value)
        {
            return value != null && value != Type.Missing && !(value is Missing);
        }
    }
}
