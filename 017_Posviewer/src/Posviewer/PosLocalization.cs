/*
 * The interface texts of Posviewer in one language, read with XmlSerializer from
 * Languages/<culture>/Posviewer.xml (root element PosLocalization, one element per text).
 */
namespace Posviewer
{
    /// <summary>
    /// XmlSerializer fills each public get/set property from the child element of the same name; an
    /// element missing from the file leaves its property null, so any text here may be null.
    /// </summary>
    public class PosLocalization
    {
        public string BoxOffice { get; set; }
        public string Cam { get; set; }
        public string CancelButton { get; set; }
        public string CheckAll { get; set; }
        /// <summary>
        /// Element names are matched case-sensitively, so the file must spell each element exactly
        /// as its property is spelled here, ClientStatusConnect included.
        /// </summary>
        public string ClientStatusConnect { get; set; }
        public string ClientStatusDisconnect { get; set; }
        public string Copy { get; set; }
        public string Data { get; set; }
        /// <summary>
        /// Inside this class the name DateTime means this property, so code added here that needs
        /// the System.DateTime type must write it qualified.
        /// </summary>
        public string DateTime { get; set; }
        public string DateTimeFrom { get; set; }
        public string DateTimeTo { get; set; }
        public string DetailText { get; set; }
        public string Error { get; set; }
        public string ListReportsSql { get; set; }
        public string Parameter { get; set; }
        public string PhotoFromPos { get; set; }
        public string PhotoFromPosWithDetail { get; set; }
        public string Pos { get; set; }
        public string PosCaption { get; set; }
        public string PosStateBusy { get; set; }
        public string PosStateConnected { get; set; }
        public string PosStateDisconnected { get; set; }
        public string PosStatusCancelled { get; set; }
        public string PosStatusError { get; set; }
        public string PosStatusOk { get; set; }
        public string PrintFormTitle { get; set; }
        public string ReportDate { get; set; }
        public string Reports { get; set; }
        public string SearchButton { get; set; }
        public string SearchResultCaption { get; set; }
        public string State { get; set; }
        public string Status { get; set; }
        public string Total { get; set; }
        public string UncheckAll { get; set; }
        public string Value { get; set; }
    }
}
