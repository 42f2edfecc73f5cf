/*
 * Shared constants for the viewer and its master side: column data type codes, object type and
 * message identifiers, a query placeholder and column names. It also holds enums for client
 * connection state, operation outcome and video source.
 */
namespace Posviewer.Common
{
    /// <summary> Испольуземые типы данных в колонках таблиц в БД интеллекта </summary>
    /// <remarks> Содержит взаимные обозначения данных в мастере и клиенте </remarks>
    public enum FieldType
    {
        /// <summary>
        /// Values are explicit and not consecutive, so conversions must go by number, not by
        /// declaration order.
        /// </summary>
        adNumber = 5,
        adDate = 7,
        adDBTimeStamp = 135,
        adString = 202,
    }

    public static class PosConstants
    {
        /// <summary> Тип объекта POSVIEWER </summary>
        public const string OBJTYPE = "POSVIEWER";

        /// <summary> Количество колонок в списке объектов Posviewer </summary>
        public const int COUNT_COLUMN_LIST_VIEW_VIEWER = 4;

        /// <summary> Количество колонок в списке объектов Posviewer на мастере</summary>
        public const int COUNT_COLUMN_LIST_VIEW_MASTER = 4;

        public const int QUERY_SERVER = 977;

        /// <summary>Идентификатор сообщения для воспроизведения видео</summary>
        public const string GO_VIDEO = "GO_VIDEO";

        /// <summary> Идентификатор колонки для проверки со значением objId </summary>
        public const string CHECK_ID_COLUMN = "ID";

        /// <summary> Параметр с идентификатором объекта в запросе </summary>
        public const string OBJ_ID_PARAM = "%objid%";

        /// <summary> Колонка с номером фрагмента записи в таблице MULTIMEDIA_TBL </summary>
        public const string FRACTION_COL = "fraction";
    }

    /// <summary>
    /// Values are explicit and start at zero, so default(PosState) is Disconnected.
    /// </summary>
    public enum PosState
    {
        /// <summary> client has no connection</summary>
        Disconnected = 0,

        /// <summary> client has connection</summary>
        Connected = 1,

        /// <summary> client busi</summary>
        Busy = 2,
    }

    /// <summary>
    /// Zero is Ok, so an unset PosStatus reads as success.
    /// </summary>
    public enum PosStatus
    {
        Ok = 0,
        Error = 1,
        Canceled = 2,
    }

    /// <summary>
    /// Without explicit values VideoServer is 0 and Archive is 1, so reordering them changes their
    /// numbers and the default.
    /// </summary>
    public enum SourceVideoMode
    {
        /// <summary>Видео</summary>
        VideoServer,
        /// <summary>Архив</summary>
        Archive
    }
}
