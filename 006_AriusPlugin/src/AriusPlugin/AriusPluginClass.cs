/*
 * Parses a buffer of NUL-separated, fixed-width register records into XML transaction blocks, one
 * per record, and raises OnDataReady for each block. Each record is sliced at fixed offsets into
 * register, function code, operation code, description, quantity, unit, unit value and total. The
 * function code selects a name and, for four functions, a table that turns the operation code into
 * text. Numeric fields lose their zero padding and get a comma before their implied decimals. A
 * record that is too short or has an unknown code is reported through OnPosError and skipped, and
 * the rest of the buffer is still processed.
 */
using ForwardContracts;
using DRAREREX.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace AriusPlugin
{
    public class AriusPluginClass : IPosPlugin2
    {
        private const int COUNT_CHAR = 140;
        /// <summary>
        /// Implied decimal places of the quantity field: the comma goes this many digits from the
        /// right.
        /// </summary>
        private const int PRECISION_QUANTITY = 3;
        /// <summary>
        /// Implied decimal places shared by the unit value and the total.
        /// </summary>
        private const int PRECISION_UNITARY_TOTAL_VALUE = 2;

        /// <summary>
        /// Maps the six-digit function code in columns 6–11 to the text written as FunctionName. A
        /// code that is not listed rejects the whole record.
        /// </summary>
        private readonly Dictionary<string, string> FUNC_NAME = new Dictionary<string, string>
        {
            { "001001", "Cashier opening" },
            { "001002", "Cashier closing" },
            { "001004", "Cashier fund" },
            { "001005", "Cashier sangria/withdrawal" },
            { "001006", "Cashier type" },
            { "001007", "Operation type" },
            { "001008", "POS event" },
            { "002001", "Coupon opening" },
            { "002002", "Coupon closing" },
            { "002003", "Coupon cancellation" },
            { "002004", "Sale cancellation" },
            { "002005", "Customer identification" },
            { "002006", "Coupon discount" },
            { "002007", "Salesman identification" },
            { "002008", "Authorizer identification" },
            { "003003", "Item cancellation" },
            { "003004", "Item inclusion" },
            { "003005", "Item consultation" },
            { "003006", "Item discount" },
            { "003007", "Item department" },
            { "004001", "Payment" },
            { "004002", "Change" },
            { "005001", "Drawer opening" },
        };

        /// <summary>
        /// Translates the 13-character operation code for function 001006. The next three tables do
        /// the same for 001007, 001008 and 004001. A code missing from its table rejects the
        /// record.
        /// </summary>
        private readonly Dictionary<string, string> VARIANTS_CASHIER_TYPE_CODE = new Dictionary<string, string>
        {
            { "0000000000001", "NORMAL" },
            { "0000000000002", "FAST" },
            { "0000000000003", "PREFERENTIAL" },
            { "0000000000004", "RECEIPTS" },
            { "0000000000005", "DRUGSTORE" },
            { "0000000000006", "CONSULT" },
            { "0000000000099", "PERSONALIZED" }
        };

        private readonly Dictionary<string, string> VARIANTS_OPERATION_TYPE_CODE = new Dictionary<string, string>
        {
            { "0000000000001", "SALE" },
            { "0000000000002", "RECEIPT" },
            { "0000000000003", "OUT / CHARGEBACK/ SANGRIA,WITHDRAWAL" },
            { "0000000000004", "ENTRANCE / CHANGE FUND" },
            { "0000000000005", "INVOICE PAYMENT" },
            { "0000000000006", "RECHARGE / CREDIT" },
            { "0000000000007", "BILL PAYMENT" },
            { "0000000000008", "BENEFIT PAYMENT" },
            { "0000000000009", "GIFT VOUCHER SALE" },
            { "0000000000010", "TRANSPORTATION TICKET" },
            { "0000000000099", "PERSONALIZED" }
        };

        private readonly Dictionary<string, string> VARIANTS_POS_EVENT_CODE = new Dictionary<string, string>
        {
            { "0000000000001", "READ X" },
            { "0000000000002", "REDUCTION Z" },
            { "0000000000003", "POWERED ON" },
            { "0000000000004", "POWERED OFF" },
            { "0000000000005", "RESTART" },
            { "0000000000006", "PAPER REPLACEMENT" },
            { "0000000000099", "PERSONALIZED" }
        };

        private readonly Dictionary<string, string> VARIANTS_PAYMENT_CODE = new Dictionary<string, string>
        {
            { "0000000000001", "MONEY" },
            { "0000000000002", "OWN CARD" },
            { "0000000000003", "3RD CARD" },
            { "0000000000004", "CHECK" },
            { "0000000000005", "PRE CHECK" },
            { "0000000000006", "TICKET" },
            { "0000000000099", "PERSONALIZED" }
        };

        public event EventHandler<DataReadyEventArgs> OnDataReady;

        public event EventHandler<ResponseEventArgs> OnResponse;

        public event EventHandler<PosErrorEventArgs> OnPosError;

		/// <summary>
		/// Sign flag for the total of the record being parsed. It is reset before each record's
		/// total is read.
		/// </summary>
		bool negativeTotal = false;
		
		public void ProcessData(byte[] data, PluginAdditionalInfo info)
        {
            if (data != null)
            {
                // Records are split on NUL after UTF-8 decoding. Empty or blank pieces, such as
                // the one after a trailing NUL or line ends after it, are skipped below.
                IList<string> blocksOperations = Encoding.UTF8.GetString(data).Split('\0').ToList();

                foreach (string operation in blocksOperations)
                {
                    if (!string.IsNullOrWhiteSpace(operation))
                    {
                        // Every field is read at a fixed offset up to column 80, so a shorter
                        // record is reported and skipped. Columns 0–5 hold the register number.
                        if (operation.Length < 80) { onError(new Exception($"Short record - {operation}")); continue; }
                        string cashierNumber = operation.Substring(0, 6);
                        string functionNumber = operation.Substring(6, 6);
                        string functionName = string.Empty;
                        // The indexer throws for an unknown code. The catch reports the code and
                        // moves on to the next record without emitting anything.
                        try { functionName = FUNC_NAME[functionNumber]; }
                        catch (Exception) { onError(new Exception($"Undefined function code - {functionNumber}")); continue; }
                        // Leading zeros are dropped for FunctionNumber, so 001006 is written as
                        // 1006.
                        TransactionBlock transactionBlock = new TransactionBlock(functionNumber.TrimStart('0'), functionName);
                        transactionBlock.AddValue("CashierNumber", cashierNumber);
                        string operationCode = operation.Substring(12, 13);
                        string operationCodeAdjusted = string.Empty;
                        try
                        {
                            // Only these four functions translate the code in columns 12–24. A
                            // lookup miss throws into the catch below, which reports the raw code
                            // and skips the record. Every other function writes the 13 characters
                            // unchanged, zeros included.
                            switch (functionNumber)
                            {
                                // Cashier type
                                case "001006":
                                    operationCodeAdjusted = VARIANTS_CASHIER_TYPE_CODE[operationCode];
                                    break;
                                // Operation type
                                case "001007":
                                    operationCodeAdjusted = VARIANTS_OPERATION_TYPE_CODE[operationCode];
                                    break;
                                // POS event
                                case "001008":
                                    operationCodeAdjusted = VARIANTS_POS_EVENT_CODE[operationCode];
                                    break;
                                // Payment
                                case "004001":
                                    operationCodeAdjusted = VARIANTS_PAYMENT_CODE[operationCode];
                                    break;
                                // Other values
                                default:
                                    operationCodeAdjusted = operationCode;
                                    break;
                            }
                        }
                        catch (Exception) { onError(new Exception($"Undefined operation code - {operationCode}")); continue; }
                        transactionBlock.AddValue("Code", operationCodeAdjusted);
                        // The description comes from columns 25–49 with its padding trimmed. A
                        // blank field becomes an empty element.
                        string description = operation.Substring(25, 25);
                        description = description.Trim();
                        if (string.IsNullOrWhiteSpace(description))
                            description = "";
                        transactionBlock.AddValue("Description", description);
                        // The quantity comes from columns 50–57. TrimStart('0') strips the leading
                        // zeros, and a comma is inserted before the last three digits (padded to
                        // 0,xxx when no more remain). For example, 01234500 becomes 1234500 and
                        // then 1234,500, while 00000500 becomes 500 and then 0,500. An all-zero
                        // field yields 0.
                        string quantity = operation.Substring(50, 8);
                        quantity = quantity.TrimStart('0');
                        if (!string.IsNullOrEmpty(quantity))
                        {
                            if (quantity.Length > PRECISION_QUANTITY)
                                quantity = quantity.Insert(quantity.Length - PRECISION_QUANTITY, ",");
                            else
                                quantity = "0," + quantity.PadLeft(PRECISION_QUANTITY, '0');
                        }
                        else
                        {
                            quantity = "0";
                        }
                        transactionBlock.AddValue("Quantity", quantity);
                        // Columns 58–59 are written exactly as they are.
                        string unit = operation.Substring(58, 2);
                        transactionBlock.AddValue("Unit", unit);
                        // The unit value comes from columns 60–69 and is formatted the same way
                        // with two decimals. For example, 0000012345 becomes 12345 and then
                        // 123,45, and 0000000050 becomes 0,50.
                        string unitaryValue = operation.Substring(60, 10);
                        unitaryValue = unitaryValue.TrimStart('0');
                        if (!string.IsNullOrEmpty(unitaryValue))
                        {
                            if (unitaryValue.Length > PRECISION_UNITARY_TOTAL_VALUE)
                                unitaryValue = unitaryValue.Insert(unitaryValue.Length - PRECISION_UNITARY_TOTAL_VALUE, ",");
                            else
                                unitaryValue = "0," + unitaryValue.PadLeft(PRECISION_UNITARY_TOTAL_VALUE, '0');
                        }
                        else
                        {
                            unitaryValue = "0";
                        }
                        transactionBlock.AddValue("UnitaryValue", unitaryValue);
                        // The total comes from columns 70–79. A leading minus is removed before
                        // trimming and put back after the comma is placed, so -000012345 becomes
                        // 12345, then 123,45, then -123,45.
                        string totalValue = operation.Substring(70, 10);
						negativeTotal = false;
						if (totalValue[0] == '-')
						{
							totalValue = totalValue.Remove(0,1);
							negativeTotal = true;
						}
                        totalValue = totalValue.TrimStart('0');
                        // A total that trims to nothing, such as an all-zero field, adds no
                        // TotalValue element at all, whereas quantity and unit value fall back to
                        // 0.
                        if (!string.IsNullOrEmpty(totalValue))
                        {
                            if (totalValue.Length > PRECISION_UNITARY_TOTAL_VALUE)
                                totalValue = totalValue.Insert(totalValue.Length - PRECISION_UNITARY_TOTAL_VALUE, ",");
                            else
                                totalValue = "0," + totalValue.PadLeft(PRECISION_UNITARY_TOTAL_VALUE, '0');
							
							if (negativeTotal)
							 totalValue =totalValue.Insert(0, "-");	
								
                            transactionBlock.AddValue("TotalValue", totalValue);
                        }
                        // Raised synchronously once for each accepted record, after all of its
                        // fields have been added.
                        CSU.Call(this, OnDataReady, new DataReadyEventArgs("*", transactionBlock.Xml, null));
                    }
                }
            }
        }

        public string GetPluginType()
        {
            return "AriusPlugin";
        }

        public string GetFullDescription()
        {
            return "Arius";
        }

        /// <summary>
        /// Wraps the exception in PosErrorEventArgs and raises OnPosError only if something is
        /// subscribed.
        /// </summary>
        private void onError(Exception ex)
        {
            CSU.Call(this, OnPosError, new PosErrorEventArgs(ex));
        }
    }
}
