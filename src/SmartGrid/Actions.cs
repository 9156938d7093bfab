/*
 * Static entry points open the SmartGrid wizard and, when the user confirms with OK, create a
 * SmartGrid document from the model the wizard returns. Wizard starts empty and SampleWizard loads
 * a template first. FromEditor and FromQueryBuilder take the current SQL from the active editor or
 * query builder and pass it to OpenWizardFromSqlStatement, together with that document's
 * connection and selected database, so the wizard opens with a prefilled model. Each form is
 * disposed once its dialog closes, whether or not a document was created.
 */
using System.Windows.Forms;
using Torritix.Toad.SmartGrid;
using Torritix.Toad.SmartGrid.Model;
using Torritix.Toad.SmartGrid.Wizard;
using Quest.Toad.Db;
using Quest.Toad.Editor;
using Quest.Toad.Gui;
using Quest.Toad.QueryBuilder;
using Quest.Toad.Util;
using Global = Quest.Toad.Util.Global;

namespace Torritix.Toad.Implementation.SmartGrid
{
    public class Actions
    {
        public static void Wizard()
        {
            using (SmartGridWizardForm wizard = new SmartGridWizardForm(null))
            {
                if (wizard.ShowDialog(Global.MainForm) == DialogResult.OK)
                {
                    SmartGridControl.CreateDocument(wizard.GetModel());
                }
            }
        }

        public static void SampleWizard()
        {
            using (SmartGridWizardForm wizard = new SmartGridWizardForm(null))
            {
                // The template is opened before the dialog is shown, so the wizard starts with its
                // content already loaded.
                wizard.OpenTemplate();
                if (wizard.ShowDialog(Global.MainForm) == DialogResult.OK)
                {
                    SmartGridControl.CreateDocument(wizard.GetModel());
                }
            }
        }

        public static void FromEditor()
        {
            // Does nothing when the active document is not an editor or when its current statement
            // is null or empty.
            if (Global.MainForm.ActiveDocument is EditorForm)
            {
                EditorForm editor = Global.MainForm.ActiveDocument as EditorForm;
                string sql = editor.CurrentStatement;
                if (!string.IsNullOrEmpty(sql))
                {
                    IConnection connection = editor.Connection;
                    string selectedDatabase = editor.SelectedDatabase;
                    OpenWizardFromSqlStatement(sql, connection, selectedDatabase);
                }
            }
        }

        public static void FromQueryBuilder()
        {
            if (Global.MainForm.ActiveDocument is QueryBuilder)
            {
                QueryBuilder builder = Global.MainForm.ActiveDocument as QueryBuilder;
                // SendSql supplies the builder's SQL text; a null or empty result means no wizard
                // opens.
                string sql = builder.SendSql();
                if (!string.IsNullOrEmpty(sql))
                {
                    IConnection connection = builder.Connection;
                    string selectedDatabase = builder.SelectedDatabase;
                    OpenWizardFromSqlStatement(sql, connection, selectedDatabase);
                }
            }
        }

        private static void OpenWizardFromSqlStatement(string statement, IConnection connection, string selectedDatabase)
        {
            // Does nothing when the editor or builder has no connection.
            if (connection == null)
                return;
            // The prefilled model has exactly one connection, whose only schema is the selected
            // database, and one query named NewQuery1 whose single version holds the statement;
            // Formats stays null.
            SmartGridModel model = new SmartGridModel
            {
                Connections = new[]
                                  {
                                      new SmartGridConnection
                                          {
                                              // The identifier is read by casting to the concrete
                                              // Connection type, so the document's connection must
                                              // be of that type.
                                              ConnectionIdentifier = ToadConnection.ConnectionIdentifier(connection),
                                              Schemas = new[] {selectedDatabase}
                                          }
                                  },
                Queries = new[]
                              {
                                  new SmartGridQuery
                                      {
                                          Formats = null,
                                          Versions = new[] {new SmartGridVersion {Query = statement}},
                                          Name = "NewQuery1"
                                      },
                              }
            };
            using (SmartGridWizardForm wizard = new SmartGridWizardForm(model))
            {
                wizard.SetStartPage(1);
                if (wizard.ShowDialog(Global.MainForm) == DialogResult.OK)
                {
                    SmartGridControl.CreateDocument(wizard.GetModel());
                }
            }
        }
    }
}
