// Stand-in for ActiproSoftware's SyntaxEditor: a plain multi-line text box, no highlighting.
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor
{
    public class SyntaxEditor : TextBox
    {
        public SyntaxEditor()
        {
            Multiline = true;
            ScrollBars = ScrollBars.Both;
            Document = new Document(this);
        }

        public Document Document { get; private set; }
    }

    public class Document
    {
        readonly SyntaxEditor editor;

        public Document(SyntaxEditor editor) { this.editor = editor; }

        public string Text
        {
            get { return editor.Text; }
            set { editor.Text = value; }
        }
    }
}
