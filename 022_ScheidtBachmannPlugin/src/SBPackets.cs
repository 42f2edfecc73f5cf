/*
 * Supplies the XML text for each TransactionBlock that PosPlugin2.sendXml raises. Most entries are
 * composite format strings whose numbered placeholders string.Format fills by position, so a
 * template's placeholder order must match the argument list at its call site, and any literal
 * brace would need doubling. The filled text goes to XmlDocument.LoadXml, so each entry must stay
 * one well-formed root element after substitution. Field values arrive already XML-escaped by
 * addNameValue.
 */
namespace ScheidtBachmannPlugin
{
	public class SBPackets
	{
		/// <summary>
		/// Article line with eleven arguments, ending with quantity, fuelling point and text;
		/// Function7 keeps this same order because both are filled by one Format call.
		/// </summary>
		public const string Function1 =
			"\r\n<TransactionBlock>" +
			"\r\n   \t<FunctionNumber>1</FunctionNumber>" +
			"\r\n    <FunctionName>Регистрация артикула</FunctionName>" +
			"\r\n    <TransmissionNo>{0}</TransmissionNo>" +
			"\r\n    <TransactionTimestamp>{1}</TransactionTimestamp>    " +
			"\r\n\t<POSNr>{2}</POSNr>" +
			"\r\n    <SequenceNo>{3}</SequenceNo>" +
			"\r\n\t<ReceiptNo>{4}</ReceiptNo> " +
			"\r\n\t<ArticleID>{5}</ArticleID>" +
			"\r\n\t<ArticleClassID>{6}</ArticleClassID>" +
			"\r\n\t<Amount>{7}</Amount>" +
			"\r\n\t<Quantity>{8}</Quantity>" +
			"\r\n\t<FuelingPointNo>{9}</FuelingPointNo>" +
			"\r\n\t<Text>{10}</Text>" +
			"\r\n</TransactionBlock>";

		/// <summary>
		/// Sale here and refund in Function3 take ten arguments, with special text taking the
		/// places of quantity and fuelling point.
		/// </summary>
		public const string Function2 =
			"\r\n<TransactionBlock>" +
			"\r\n   \t<FunctionNumber>2</FunctionNumber>" +
			"\r\n    <FunctionName>Регистрация блока продажи</FunctionName>" +
			"\r\n    <TransmissionNo>{0}</TransmissionNo>" +
			"\r\n    <TransactionTimestamp>{1}</TransactionTimestamp>" +
			"\r\n\t<POSNr>{2}</POSNr>" +
			"\r\n    <SequenceNo>{3}</SequenceNo>" +
			"\r\n\t<ReceiptNo>{4}</ReceiptNo> " +
			"\r\n\t<ArticleID>{5}</ArticleID>" +
			"\r\n\t<ArticleClassID>{6}</ArticleClassID>" +
			"\r\n\t<Amount>{7}</Amount>" +
			"\r\n\t<Text>{8}</Text>" +
			"\r\n    <SpecialText>{9}</SpecialText>" +
			"\r\n</TransactionBlock>";

		public const string Function3 =
			"\r\n<TransactionBlock>" +
			"\r\n   \t<FunctionNumber>3</FunctionNumber>" +
			"\r\n    <FunctionName>Возврат</FunctionName>" +
			"\r\n    <TransmissionNo>{0}</TransmissionNo>" +
			"\r\n    <TransactionTimestamp>{1}</TransactionTimestamp>" +
			"\r\n\t<POSNr>{2}</POSNr>" +
			"\r\n    <SequenceNo>{3}</SequenceNo>" +
			"\r\n\t<ReceiptNo>{4}</ReceiptNo> " +
			"\r\n\t<ArticleID>{5}</ArticleID>" +
			"\r\n\t<ArticleClassID>{6}</ArticleClassID>" +
			"\r\n\t<Amount>{7}</Amount>" +
			"\r\n\t<Text>{8}</Text>" +
			"\r\n    <SpecialText>{9}</SpecialText>" +
			"\r\n</TransactionBlock>";

		/// <summary>
		/// Function4 to Function6 are the fuelling-status blocks and take only transmission number,
		/// timestamp and fuelling point.
		/// </summary>
		public const string Function4 =
			"\r\n<TransactionBlock>" +
			"\r\n   \t<FunctionNumber>4</FunctionNumber>" +
			"\r\n    <FunctionName>Начало заправки</FunctionName>" +
			"\r\n    <TransmissionNo>{0}</TransmissionNo>" +
			"\r\n    <TransactionTimestamp>{1}</TransactionTimestamp>" +
			"\r\n\t<FuelingPointNo>{2}</FuelingPointNo>" +
			"\r\n</TransactionBlock>";

		public const string Function5 =
			"\r\n<TransactionBlock>" +
			"\r\n   \t<FunctionNumber>5</FunctionNumber>" +
			"\r\n    <FunctionName>Конец заправки</FunctionName>" +
			"\r\n    <TransmissionNo>{0}</TransmissionNo>" +
			"\r\n    <TransactionTimestamp>{1}</TransactionTimestamp>" +
			"\r\n\t<FuelingPointNo>{2}</FuelingPointNo>" +
			"\r\n</TransactionBlock>";

		public const string Function6 =
			"\r\n<TransactionBlock>" +
			"\r\n   \t<FunctionNumber>6</FunctionNumber>" +
			"\r\n    <FunctionName>Освобождение колонки</FunctionName>" +
			"\r\n    <TransmissionNo>{0}</TransmissionNo>" +
			"\r\n    <TransactionTimestamp>{1}</TransactionTimestamp>" +
			"\r\n\t<FuelingPointNo>{2}</FuelingPointNo>" +
			"\r\n</TransactionBlock>";

		public const string Function7 =
			"\r\n<TransactionBlock>" +
			"\r\n   \t<FunctionNumber>7</FunctionNumber>" +
			"\r\n    <FunctionName>Сторнирование артикула</FunctionName>" +
			"\r\n    <TransmissionNo>{0}</TransmissionNo>" +
			"\r\n    <TransactionTimestamp>{1}</TransactionTimestamp>" +
			"\r\n\t<POSNr>{2}</POSNr>" +
			"\r\n    <SequenceNo>{3}</SequenceNo>" +
			"\r\n\t<ReceiptNo>{4}</ReceiptNo> " +
			"\r\n\t<ArticleID>{5}</ArticleID>" +
			"\r\n\t<ArticleClassID>{6}</ArticleClassID>" +
			"\r\n\t<Amount>{7}</Amount>" +
			"\r\n\t<Quantity>{8}</Quantity>" +
			"\r\n\t<FuelingPointNo>{9}</FuelingPointNo>" +
			"\r\n\t<Text>{10}</Text>" +
			"\r\n</TransactionBlock>";

		/// <summary>
		/// Serves function numbers 8 to 11; number and name come first as {0} and {1}, shifting the
		/// shared fields up by two.
		/// </summary>
		public const string FunctionX =
			"\r\n<TransactionBlock>" +
			"\r\n   \t<FunctionNumber>{0}</FunctionNumber>" +
			"\r\n    <FunctionName>{1}</FunctionName>" +
			"\r\n    <TransmissionNo>{2}</TransmissionNo>" +
			"\r\n    <TransactionTimestamp>{3}</TransactionTimestamp>" +
			"\r\n\t<POSNr>{4}</POSNr>\t" +
			"\r\n\t<SpecialText>{5}</SpecialText>" +
			"\r\n</TransactionBlock>";

		/// <summary>
		/// Receipt header with no placeholders, loaded directly without string.Format.
		/// </summary>
		public const string Function20 =
			"\r\n<TransactionBlock>" +
			"\r\n   <FunctionNumber>20</FunctionNumber>" +
			"\r\n   <FunctionName>Начало чека</FunctionName>" +
			"\r\n </TransactionBlock>";

	}
}
