/*
 * Offers three report layouts in a one-column grid, shows a bundled preview bitmap for the clicked
 * row, and on OK builds and opens the chosen report. PrintReport first asks the parent form's
 * monitor link to export the selected camera's frame to a temp bitmap in the export folder, then
 * reads it back as Base64. formatCheckReport then assembles the XML from the parent form's
 * selected viewer, camera map, frame time and detail lines. The XML is saved as report.xml and
 * passed with a template path to the external viewer process, after which the temp frame file is
 * deleted.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Posviewer.Properties;
using System.Windows;
using DRAREREX.AppSetting;
using System.Xml.Linq;
using System.Diagnostics;
using OemInfoNativeLibrary;

namespace Posviewer
{
    public class PrintForm : Form
    {
        /// <summary>
        /// Each value is stored in a grid row's Tag and selects the preview bitmap, the template
        /// file and the shape of the XML.
        /// </summary>
        public enum ReportType
        {
            PhotoFromPos,
            PhotoFromPosWithDetail,
            DetailText
        }

        /// <summary>
        /// Supplies all report data (selected viewer, its titles and camera, current frame time,
        /// detail lines) and the channel used to export the frame.
        /// </summary>
        private PosClientForm _parentForm;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBoxReports;
        private System.Windows.Forms.PictureBox pictureBoxPreview;
        private System.Windows.Forms.DataGridView dataGridViewTemplates;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;

        public PrintForm( PosClientForm parentForm )
        {
            InitializeComponent();
            _parentForm = parentForm;
            this.BackColor = OemInfo.Get_Oem_Client_Interface_Form_Color();
            // The preview starts on the first template's picture, matching the first row the grid
            // will list.
            pictureBoxPreview.Image = Resources.PhotoFromPos;
            this.Text = PosMainForm.Localization.PrintFormTitle;
            groupBoxReports.Text = PosMainForm.Localization.Reports;
            // Must run after InitializeComponent, because it adds a column and rows to the grid
            // created there.
            filldataGridViewTemplates();
        }

        private void filldataGridViewTemplates()
        {
            var templates = new[]
            {
                new { Text = PosMainForm.Localization.PhotoFromPos, Type = ReportType.PhotoFromPos },
                new { Text = PosMainForm.Localization.PhotoFromPosWithDetail, Type = ReportType.PhotoFromPosWithDetail },
                new { Text = PosMainForm.Localization.DetailText, Type = ReportType.DetailText }
            };

            // The single column has an empty header, and headers are hidden, so each row shows
            // only the localized template name.
            dataGridViewTemplates.Columns.Add( "TemplateColumn", "" );

            foreach ( var template in templates )
            {
                int index = dataGridViewTemplates.Rows.Add( template.Text );
                // The enum in Tag is what the click and OK handlers read back, so the displayed
                // text is never parsed.
                dataGridViewTemplates.Rows[index].Tag = template.Type;
            }
        }

        private void dataGridViewTemplates_CellClick( object sender, DataGridViewCellEventArgs e )
        {
            // Header clicks report index -1, so they are skipped and Rows is never indexed with a
            // negative value.
            if ( e.RowIndex >= 0 && e.ColumnIndex >= 0 )
            {
                DataGridViewRow row = dataGridViewTemplates.Rows[e.RowIndex];
                if ( row.Tag != null )
                {
                    ReportType type = (ReportType)row.Tag;
                    Bitmap image = null;
                    switch ( type )
                    {
                        case ReportType.PhotoFromPos:
                            image = Resources.PhotoFromPos;
                            break;
                        case ReportType.PhotoFromPosWithDetail:
                            image = Resources.PhotoFromPosWithDetail;
                            break;
                        case ReportType.DetailText:
                            image = Resources.DetailText;
                            break;
                    }
                    pictureBoxPreview.Image = image;
                }
            }
        }

        private void buttonOk_Click( object sender, EventArgs e )
        {
            // CurrentRow is null when the grid has no current cell; in that case, or with an
            // untagged row, OK just closes without printing.
            if ( dataGridViewTemplates.CurrentRow != null )
            {
                var selectedRow = dataGridViewTemplates.CurrentRow;
                if ( selectedRow.Tag != null )
                {
                    ReportType type = (ReportType)selectedRow.Tag;
                    PrintReport( type );
                }
            }

            // The form closes whether printing was started or skipped, and Process.Start does not
            // wait for the viewer, so closing is immediate.
            Close();
        }

        private void PrintReport( ReportType type )
        {
            string imagePath = string.Empty;
            string imageBase64 = string.Empty;

            try
            {
                // CreateDirectory does nothing if the folder already exists, so the export target
                // is present before the frame is requested.
                Directory.CreateDirectory( PosMainForm.ExportFolder );
                // The parent form's Id keeps the temp name apart per parent form; for example, Id
                // 3 gives temp_3.bmp in the export folder.
                imagePath = $"{PosMainForm.ExportFolder}\\temp_{_parentForm.Id}.bmp";
                string camId = _parentForm.GetSelectedTitle().CamId;
                // For cam 5 this reads MONITOR||EXPORT_FRAME|cam<5>,file<…\temp_3.bmp>, asking the
                // monitor side to write the current frame to imagePath.
                string message = $"MONITOR||EXPORT_FRAME|cam<{camId}>,file<{imagePath}>";
                _parentForm.DoReactMonitor( message );
                // The file is read as soon as DoReactMonitor returns. Any failure in this block is
                // only logged, which leaves imageBase64 empty, so the report is still built, just
                // without a frame element.
                byte[] imageArray = System.IO.File.ReadAllBytes( imagePath );
                imageBase64 = Convert.ToBase64String( imageArray );
            }
            catch ( Exception except )
            {
                PosMainForm.Logging.Error( except.Message );
            }

            try
            {
                string template = string.Empty;
                XDocument xml = null;
                // Each type pairs a template with an XML shape: frame only, frame plus detail
                // table, or detail table only, where the empty Base64 suppresses the frame.
                switch ( type )
                {
                    case ReportType.PhotoFromPos:
                        template = "Print1CheckReport.rst";
                        xml = formatCheckReport( imageBase64, false, PosMainForm.Localization.PhotoFromPos );
                        break;
                    case ReportType.PhotoFromPosWithDetail:
                        template = "Print2CheckReport.rst";
                        xml = formatCheckReport( imageBase64, true, PosMainForm.Localization.PhotoFromPosWithDetail );
                        break;
                    case ReportType.DetailText:
                        template = "Print3CheckReport.rst";
                        xml = formatCheckReport( string.Empty, true, PosMainForm.Localization.DetailText );
                        break;
                }

                if ( xml != null && !string.IsNullOrEmpty(template))
                {
                    var xmlFile = $"{PosMainForm.ExportFolder}\\report.xml";
                    // The file name never changes, so each print overwrites the previous
                    // report.xml.
                    xml.Save( xmlFile );
                    var fullpathTemplate = $"Pos\\{template}";
                    var fullpathReporter = $"{PosMainForm.AppPath}\\ReportViewer\\ReportViewer.exe";
                    // Both paths are quoted so that spaces survive. The template resolves under
                    // ReportViewer\templates\Pos, for example
                    // …\templates\Pos\Print2CheckReport.rst, and the XML path is the second
                    // argument.
                    var arguments = $"\"{PosMainForm.AppPath}\\ReportViewer\\templates\\{fullpathTemplate}\" \"{xmlFile}\"";
                    Process.Start( fullpathReporter, arguments );
                }
            }
            catch ( Exception e )
            {
                // Failures while building, saving or launching the report are shown to the
                // operator, unlike frame-export failures, which are only logged.
                MessageBox.Show( e.Message, PosMainForm.Localization.Error, MessageBoxButtons.OK, MessageBoxIcon.Error );
            }

            // Runs after both try blocks, so the temp frame is removed whether or not the viewer
            // started. imagePath is empty only if the first block failed before assigning it.
            if ( !string.IsNullOrEmpty( imagePath ) )
                File.Delete( imagePath );
        }

        /// <summary>
        /// Builds the report: a header title, then a protocol of register name, camera name and
        /// frame time, then the current time of printing and the optional Base64 frame. When
        /// needDetai is set it adds a table with one protocol/value row per detail line.
        /// </summary>
        private XDocument formatCheckReport( string imageBase64, bool needDetai, string titleName )
        {
            var details = _parentForm.GetReportDetailResult( _parentForm.SelectedViewer );
            string posName = string.Empty;
            // A selected viewer missing from the map leaves posName empty.
            if ( _parentForm._viewers.TryGetValue(_parentForm.SelectedViewer, out var viewer ))
            {
                posName = viewer?.BaseParams?.Name;
            }

            string cameraName = string.Empty;
            string camId = _parentForm.GetSelectedTitle().CamId;
            // The camera name is looked up by the selected title's CamId, and an unknown id leaves
            // it empty.
            if ( _parentForm._camerasToIp.TryGetValue( camId, out var camera ) )
            {
                cameraName = camera?.Name;
            }

            // LINQ to XML skips null content, so the conditional nulls below simply omit the frame
            // or the table. Times use the current culture's default ToString format.
            XDocument xml = new XDocument(
                new XElement( "report",
                    new XElement( "header",
                        new XElement( "title", titleName ) ),
                    new XElement( "body",
                        new XElement( "protocol",
                            new XElement( "properties",
                                new XElement( "property",
                                    new XAttribute( "label", PosMainForm.Localization.BoxOffice ),
                                    new XAttribute( "value", posName ) ),
                                new XElement( "property",
                                    new XAttribute( "label", PosMainForm.Localization.Cam ),
                                    new XAttribute( "value", cameraName ) ),
                                new XElement( "property",
                                    new XAttribute( "label", PosMainForm.Localization.DateTime ),
                                    new XAttribute( "value", _parentForm._currentVideoFrameDate.ToString() ) ) ),
                            new XElement( "date-time", string.Format("{0} {1}", PosMainForm.Localization.ReportDate, DateTime.Now.ToString() )),
                            string.IsNullOrEmpty( imageBase64 ) ? null :
                                new XElement( "frame", imageBase64 ) ),
                        !needDetai ? null :
                        new XElement( "table",
                            new XElement( "thead",
                                new XElement( "value", new XAttribute( "name", PosMainForm.Localization.Data)),
                                new XElement( "date", new XAttribute( "name", PosMainForm.Localization.DateTime)) ),
                            new XElement( "tbody",
                                details.Select( detail =>
                                    new XElement( "protocol", new XElement( "value", detail ) )
                                )
                            )
                        )
                    )
                ) );

            return xml;
        }

        private void buttonCancel_Click( object sender, EventArgs e )
        {
            Close();
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// The grid is read-only with single full-row selection, hidden headers and a stretched
        /// column, so it acts as a plain pick list beside the preview. CellClick and both button
        /// handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxReports = new System.Windows.Forms.GroupBox();
            this.pictureBoxPreview = new System.Windows.Forms.PictureBox();
            this.dataGridViewTemplates = new System.Windows.Forms.DataGridView();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBoxReports.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewTemplates)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxReports
            // 
            this.groupBoxReports.Controls.Add( this.pictureBoxPreview );
            this.groupBoxReports.Controls.Add( this.dataGridViewTemplates );
            this.groupBoxReports.ForeColor = System.Drawing.SystemColors.WindowText;
            this.groupBoxReports.Location = new System.Drawing.Point( 12, 12 );
            this.groupBoxReports.Name = "groupBoxReports";
            this.groupBoxReports.Size = new System.Drawing.Size( 323, 226 );
            this.groupBoxReports.TabIndex = 0;
            this.groupBoxReports.TabStop = false;
            // 
            // pictureBoxPreview
            // 
            this.pictureBoxPreview.Location = new System.Drawing.Point( 166, 19 );
            this.pictureBoxPreview.Name = "pictureBoxPreview";
            this.pictureBoxPreview.Size = new System.Drawing.Size( 151, 193 );
            this.pictureBoxPreview.TabIndex = 1;
            this.pictureBoxPreview.TabStop = false;
            // 
            // dataGridViewTemplates
            // 
            this.dataGridViewTemplates.AllowUserToAddRows = false;
            this.dataGridViewTemplates.AllowUserToDeleteRows = false;
            this.dataGridViewTemplates.AllowUserToResizeColumns = false;
            this.dataGridViewTemplates.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewTemplates.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridViewTemplates.BackgroundColor = System.Drawing.Color.Silver;
            this.dataGridViewTemplates.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewTemplates.ColumnHeadersVisible = false;
            this.dataGridViewTemplates.GridColor = System.Drawing.SystemColors.WindowFrame;
            this.dataGridViewTemplates.Location = new System.Drawing.Point( 6, 19 );
            this.dataGridViewTemplates.MultiSelect = false;
            this.dataGridViewTemplates.Name = "dataGridViewTemplates";
            this.dataGridViewTemplates.ReadOnly = true;
            this.dataGridViewTemplates.RowHeadersVisible = false;
            this.dataGridViewTemplates.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewTemplates.Size = new System.Drawing.Size( 151, 193 );
            this.dataGridViewTemplates.TabIndex = 0;
            this.dataGridViewTemplates.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler( this.dataGridViewTemplates_CellClick );
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point( 94, 244 );
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size( 75, 23 );
            this.buttonOk.TabIndex = 1;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler( this.buttonOk_Click );
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point( 178, 244 );
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size( 75, 23 );
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler( this.buttonCancel_Click );
            // 
            // PrintForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 349, 277 );
            this.Controls.Add( this.buttonCancel );
            this.Controls.Add( this.buttonOk );
            this.Controls.Add( this.groupBoxReports );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "PrintForm";
            this.groupBoxReports.ResumeLayout( false );
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewTemplates)).EndInit();
            this.ResumeLayout( false );
        }
    }
}
