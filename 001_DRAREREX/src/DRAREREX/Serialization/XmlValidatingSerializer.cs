/*
 * Serializes and deserializes T with XmlSerializer and, when a schema file name is given,
 * validates the XML against that XSD while reading. No exception leaves Serialize or Deserialize:
 * each exception, and each validation problem, is raised through OnError, and the methods return
 * false or null instead. Because a validation handler is attached, validation problems are only
 * reported and reading continues, so Deserialize can still return an object after errors. The
 * XmlSerializer is kept in a static field, which a generic class holds once per T, so every
 * instance for the same T shares one serializer created on first use.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using DRAREREX.Misc;


namespace DRAREREX.Serialization
{
    /// <summary>
    /// Сериализатор, поддерживающий валидацию при десериализации.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "False Positive.")]
    public class XmlValidatingSerializer<T> : IErrorReporter where T : class, new()
    {
        /// <summary>
        /// XML-схема.
        /// </summary>
        private string _schemaName;

        /// <summary>
        /// XML-сериализатор объектов типа T.
        /// </summary>
        /// <remarks>
        /// Из MSDN "The XML Serializer dynamically generates an assembly to serialize and 
        /// deserialize the specified types. Creating the assembly for each new serializer 
        /// typically causes poor performance. To improve performance, a caching and sharing 
        /// mechanism is built into the System.Xml.Serialization.XmlSerializer class."
        /// </remarks>
        private static XmlSerializer _serializer;


        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="schemaName">Имя файла XML-схемы.</param>
        public XmlValidatingSerializer(string schemaName)
        {
            // A null or empty name turns validation off.
            _schemaName = schemaName;
        }


        /// <summary>
        /// Сериализует объект типа T и записывает иерархию объектов в поток <paramref name="w"/>.
        /// </summary>
        /// <param name="w">Поток всвода.</param>
        /// <param name="value">Экземпляр объекта.</param>
        public bool Serialize(TextWriter w, T value)
        {
            try
            {
                serializer.Serialize(w, value);

                return true;
            }
            catch (Exception e)
            {
                Error(e);
            }

            return false;
        }

        /// <summary>
        /// Десеарилизует объект, заданный в XML-документе, читаемом с помощью объекта <paramref name="r"/>.
        /// </summary>
        /// <param name="r">Читатель XML-документа.</param>
        /// <returns>Десериализованный объект.</returns>
        public T Deserialize(TextReader r)
        {
            try
            {
                // Left null when no schema is named, in which case XmlReader.Create uses default
                // settings with no validation.
                XmlReaderSettings readerSettings = null;

                // Если определен XML-файл схемы.
                if (!string.IsNullOrEmpty(_schemaName))
                {
                    // The schema file is loaded while the settings are built, so a missing or
                    // invalid file is caught below and reported through OnError.
                    readerSettings = new XmlReaderSettings();

                    // Добавим обработчик обнаружения ошибок при десериализации.
                    readerSettings.ValidationEventHandler += new ValidationEventHandler(validationEvent);

                    // включаем проверку корректности XML-документа в соответствии с XSD-схемой.
                    readerSettings.ValidationType = ValidationType.Schema;

                    // загружаем XSD-схему.
                    readerSettings.Schemas.Add(null, _schemaName);
                }

                using (XmlReader reader = XmlReader.Create(r, readerSettings))
                {
                    // The as cast gives null if the deserialized object is not a T.
                    return serializer.Deserialize(reader) as T;
                }
            }
            catch (Exception e)
            {
                Error(e);
            }

            return null;
        }

        /// <summary>
        /// Событие возникновения ошибки.
        /// </summary>
        public event ContainingEventHandler<Exception> OnError;

        /// <summary>
        /// Оповещение об ошибке.
        /// </summary>
        /// <param name="e">Параметры события.</param>
        protected void Error(Exception e)
        {
            // With no subscribers the error is not reported anywhere.
            CSU.Call(this, OnError, e);
        }


        // Обработчик проверки XML-схемы.
        private void validationEvent(object sender, ValidationEventArgs e)
        {
            // The validation message and its position are wrapped in a plain Exception for
            // OnError.
            Error(new Exception(getErrorMessage(e)));
        }

        // Строка ошибки.
        private string getErrorMessage(ValidationEventArgs e)
        {
            if (e == null)
            {
                return string.Empty;
            }

            // The message comes first, then the file, line and column, each on its own line; for
            // example "message", "File: ...", "Line: 3", "Column: 7".
            return string.Format("{1}{0}File: {2}{0}Line: {3}{0}Column: {4}",
                Environment.NewLine,
                e.Message,
                e.Exception.SourceUri,
                e.Exception.LineNumber,
                e.Exception.LinePosition);
        }


        // XML-сериализатор, используемый в обертке.
        private XmlSerializer serializer
        {
            // Created on first access by any instance for this T and reused afterwards.
            get { return (_serializer != null) ? _serializer : _serializer = new XmlSerializer(typeof(T)); }
        }
    }
}
