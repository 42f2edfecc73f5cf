/*
 * Turns framed fuel-station messages arriving as byte chunks into XML transaction blocks.
 * ProcessData answers an ENQ with DLE '0' and switches into buffering, and every later chunk goes
 * to addDataToBuffer until a frame ending in DLE ETX plus two bytes is complete. A complete frame
 * is decoded from code page 1251, parseString splits it into numbered blocks whose fixed-width
 * fields fill the shared _packet dictionary, and sendXml picks a template from those fields and
 * raises OnDataReady. Replies go out through OnResponse and problems through OnPosError, while
 * _chequeStarted carries across frames so the receipt header is sent once before the first article
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ForwardContracts;
using System.Globalization;
using System.Xml;

namespace ScheidtBachmannPlugin
{
	class PosPlugin2 : IPosPlugin2
	{
		/// <summary>
		/// Gathers raw frame bytes across ProcessData calls and is cleared after each complete
		/// frame or a bad start.
		/// </summary>
		private List<byte> _buffer = new List<byte>();
		/// <summary>
		/// Fields of the frame just parsed, keyed by the SBConsts names plus the block flags "01"
		/// to "04"; parseString rebuilds it for each frame and sendXml reads it.
		/// </summary>
		private Dictionary<string, string> _packet = new Dictionary<string, string>();
		/// <summary>
		/// True from an ENQ until a frame is handled successfully; while set, every incoming chunk
		/// is treated as frame data, not as a control byte.
		/// </summary>
		private bool _fillingBuffer = false;
		/// <summary>
		/// Set when the receipt header is raised before an article line and cleared by a sale
		/// block, so the next article line opens a new header.
		/// </summary>
		private bool _chequeStarted = false;

		private void addDataToBuffer(byte[] data)
		{
			_buffer.AddRange(data);
			// The first byte must be DLE and, once there are two bytes, the second must be STX;
			// otherwise the partial frame is dropped and buffering stops, so the sender must begin
			// again with ENQ.
			if (_buffer[0] != SBConsts.DLE || (_buffer.Count > 1 && _buffer[1] != SBConsts.STX))
			{
				_buffer.Clear();
				_fillingBuffer = false;
				onError("Invalid packet start");
			}

			// A frame is complete when DLE ETX sits fourth and third from the end, leaving two
			// trailing bytes; six bytes is the shortest such frame.
			if (_buffer.Count >= 6 && _buffer[_buffer.Count - 4] == SBConsts.DLE && _buffer[_buffer.Count - 3] == SBConsts.ETX)
			{
				if(validateCheckSum(_buffer.ToArray()))
				{
					// Code page 1251 is single-byte, so the string has one char per buffer byte
					// and the offsets still line up: dropping 2 leading and 4 trailing chars
					// strips DLE STX, DLE ETX and the two final bytes.
					byte[] packet_unicode = Encoding.Convert(Encoding.GetEncoding(1251), Encoding.Unicode, _buffer.ToArray());
					string packet_str = Encoding.Unicode.GetString(packet_unicode);
					parseString(packet_str.Substring(2, packet_str.Length - 6));
					sendXml();
					_fillingBuffer = false;
					response(new byte[] { SBConsts.DLE, SBConsts.B1 });
				}
				else
				{
					// Buffering stays on after NAK, so a resent frame is collected from its start.
					response(new byte[] { SBConsts.NAK });
				}
				_buffer.Clear();
			}
		}

		private bool validateCheckSum(byte[] data)
		{
			return true;
		}

		#region PacketParsing

		/// <summary>
		/// Rearranges a DDMMYYYY date and an HHMMSS time into an ISO-style timestamp with zero
		/// milliseconds, e.g. time "134501" becomes "13:45:01"; the inputs need at least 8 and 6
		/// chars.
		/// </summary>
		private string formatTimestamp(string date, string time)
		{
			return string.Format("{0}-{1}-{2}T{3}:{4}:{5}.000"
				, date.Substring(4, 4)
				, date.Substring(2, 2)
				, date.Substring(0, 2)
				, time.Substring(0, 2)
				, time.Substring(2, 2)
				, time.Substring(4, 2));
		}

		/// <summary>
		/// Builds one TransactionBlock from the flagged blocks; later block kinds overwrite xmlData
		/// and posNr, so a frame with both 02 and 03 reports only the 03 result.
		/// </summary>
		private void sendXml()
		{
			string xmlData = string.Empty;
			string posNr = string.Empty;

			if(_packet["01"] != "true")
			{
				onError("01 data block is missing");
				return;
			}
			// Status "01", "02" and "03" select Function4, Function5 and Function6, and the
			// fuelling point becomes the number raised with the event.
			if (_packet["02"] == "true")
			{
				posNr = _packet[SBConsts.FUELLING_POINT_NO];
				switch (_packet[SBConsts.STATUS])
				{
					case "01":
						xmlData = string.Format(SBPackets.Function4, _packet[SBConsts.TRANSMISSION_NO], formatTimestamp(_packet[SBConsts.DATE], _packet[SBConsts.TIME]), _packet[SBConsts.FUELLING_POINT_NO]);
						break;
					case "02":
						xmlData = string.Format(SBPackets.Function5, _packet[SBConsts.TRANSMISSION_NO], formatTimestamp(_packet[SBConsts.DATE], _packet[SBConsts.TIME]), _packet[SBConsts.FUELLING_POINT_NO]);
						break;
					case "03":
						xmlData = string.Format(SBPackets.Function6, _packet[SBConsts.TRANSMISSION_NO], formatTimestamp(_packet[SBConsts.DATE], _packet[SBConsts.TIME]), _packet[SBConsts.FUELLING_POINT_NO]);
						break;
					default:
						onError("Unknown fueling status: " + _packet[SBConsts.STATUS]);
						break;
				}
			}
			if (_packet["03"] == "true")
			{
				posNr = _packet[SBConsts.POSNR];

				// Parsing uses Russian culture, so a comma is the decimal separator. Zero quantity
				// means a sale block when the amount is positive and a refund otherwise; non-zero
				// quantity means an article line.
				if (Double.Parse(_packet[SBConsts.QUANTITY], new CultureInfo("Ru-ru")) == 0)
				{
					if (Double.Parse(_packet[SBConsts.AMOUNT], new CultureInfo("Ru-ru")) > 0)
					{
						//Sale
						xmlData = string.Format(SBPackets.Function2,
							_packet[SBConsts.TRANSMISSION_NO], formatTimestamp(_packet[SBConsts.DATE], _packet[SBConsts.TIME]), _packet[SBConsts.POSNR], _packet[SBConsts.SEQUENCE_NO],
							_packet[SBConsts.RECEIPT_NO], _packet[SBConsts.ARTICLE_ID], _packet[SBConsts.ARTICLE_CLASS_ID], _packet[SBConsts.AMOUNT],
							_packet[SBConsts.TEXT], _packet[SBConsts.SPECIAL_TEXT]);
						_chequeStarted = false;
					}
					else
					{
						//Refund
						xmlData = string.Format(SBPackets.Function3,
							_packet[SBConsts.TRANSMISSION_NO], formatTimestamp(_packet[SBConsts.DATE], _packet[SBConsts.TIME]), _packet[SBConsts.POSNR], _packet[SBConsts.SEQUENCE_NO],
							_packet[SBConsts.RECEIPT_NO], _packet[SBConsts.ARTICLE_ID], _packet[SBConsts.ARTICLE_CLASS_ID], _packet[SBConsts.AMOUNT],
							_packet[SBConsts.TEXT], _packet[SBConsts.SPECIAL_TEXT]);
					}
				}
				else
				{
					// Function1 and Function7 take the same eleven arguments, which lets the
					// single Format call below fill either one.
					if(_packet["04"] == "true" && _packet[SBConsts.SPECIAL_TEXT] == "Сторно")
					{
						xmlData= SBPackets.Function7;
					}
					else
					{
						xmlData = SBPackets.Function1;
						// Before the first article line of a receipt, a separate Function20 header
						// is raised with the same posNr.
						if (!_chequeStarted)
						{
							XmlDocument header = new XmlDocument();
							header.LoadXml(SBPackets.Function20);

							if (OnDataReady != null)
								OnDataReady.Invoke(this, new DataReadyEventArgs(posNr, header, null));
							_chequeStarted = true;
						}
					}
					xmlData = string.Format(xmlData,
						_packet[SBConsts.TRANSMISSION_NO], formatTimestamp(_packet[SBConsts.DATE], _packet[SBConsts.TIME]), _packet[SBConsts.POSNR], _packet[SBConsts.SEQUENCE_NO],
						_packet[SBConsts.RECEIPT_NO], _packet[SBConsts.ARTICLE_ID], _packet[SBConsts.ARTICLE_CLASS_ID], _packet[SBConsts.AMOUNT],
						_packet[SBConsts.QUANTITY], _packet[SBConsts.FUELLING_POINT_NO],
						_packet[SBConsts.TEXT]);
				}
			}
			// Block 04 without 03 becomes a FunctionX block: the three known texts map to numbers
			// 8, 9 and 10, and any other text to 11, the only case that copies the text into
			// SpecialText.
			if (_packet["04"] == "true" && _packet["03"] != "true")
			{
				//Выполнить обработку НФ и текстовых сообщений на основе данных из строки блока 04
				posNr = _packet[SBConsts.POSNR];
				int fNumber;
				string fName;
				if (_packet[SBConsts.SPECIAL_TEXT] == "Смена закрыта")
				{
					fNumber = 8;
					fName = "Смена закрыта";
				}
				else
				if (_packet[SBConsts.SPECIAL_TEXT] == "Смена открыта")
				{
					fNumber = 9;
					fName = "Смена открыта";
				}
				else
				if (_packet[SBConsts.SPECIAL_TEXT] == "Новая смена начата")
				{
					fNumber = 10;
					fName = "Новая смена начата";
				}
				else
				{
					fNumber = 11;
					fName = "Дополнительная информация";
				}
				xmlData = string.Format(SBPackets.FunctionX, fNumber, fName, _packet[SBConsts.TRANSMISSION_NO], formatTimestamp(_packet[SBConsts.DATE], _packet[SBConsts.TIME]), _packet[SBConsts.POSNR], fNumber == 11 ? _packet[SBConsts.SPECIAL_TEXT] : string.Empty);
			}
			// A frame that yields no block (an unknown fuelling status, a header alone) sends nothing.
			if (xmlData == string.Empty)
				return;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xmlData);
			if (OnDataReady != null)
				OnDataReady.Invoke(this, new DataReadyEventArgs(posNr, doc, null));
		}

		private void parseString(string data)
		{
			_packet.Clear();
			// Presetting all four flags lets sendXml index them without a missing-key exception
			// when a block is absent.
			_packet["01"] = "false";
			_packet["02"] = "false";
			_packet["03"] = "false";
			_packet["04"] = "false";

			while (data.Length != 0)
			{
				if (data.Length < 5)
				{
					onError("Invalid string block: " + data);
					break;
				}
				// Each block is a two-digit number, a three-digit decimal size counting the 5
				// header chars, then size-5 body chars; "02009" followed by "0301" gives size 9,
				// fuelling point "03", status "01".
				string number = data.Substring(0, 2);
				int size;
				// Parsing stops at a bad size, but blocks read before it are kept and sendXml
				// still runs.
				if(!Int32.TryParse(data.Substring(2,3), out size) || size < 5 || size > data.Length)
				{
					onError("Invalid string block: " + data);
					break;
				}
				parseEvent(number, size, data.Substring(5, size-5));
				data = data.Substring(size);
			}
		}

		/// <summary>
		/// Each minimum size is the 5-char header plus the field widths read (23, 9, 79 and 59), so
		/// addNameValue never reads past the body; a short block is flagged absent again, and other
		/// numbers are flagged present but read nothing.
		/// </summary>
		private void parseEvent(string number, int size, string data)
		{
			_packet[number] = "true";
			if (number == "01")
			{
				if (size < 0x17)
				{
					_packet[number] = "false";
					onError("Invalid 01 block size: " + size);
					return;
				}
				addNameValue(SBConsts.TRANSMISSION_NO, ref data, 4);
				addNameValue(SBConsts.DATE, ref data, 8);
				addNameValue(SBConsts.TIME, ref data, 6);
			}
			if (number == "02")
			{
				if (size < 0x09)
				{
					_packet[number] = "false";
					onError("Invalid 02 block size: " + size);
					return;
				}
				addNameValue(SBConsts.FUELLING_POINT_NO, ref data, 2);
				addNameValue(SBConsts.STATUS, ref data, 2);
			}
			if (number == "03")
			{
				if (size < 0x4F)
				{
					_packet[number] = "false";
					onError("Invalid 03 block size: " + size);
					return;
				}
				addNameValue(SBConsts.POSNR, ref data, 4);
				addNameValue(SBConsts.SEQUENCE_NO, ref data, 9);
				addNameValue(SBConsts.RECEIPT_NO, ref data, 5);
				addNameValue(SBConsts.ARTICLE_ID, ref data, 8);
				addNameValue(SBConsts.ARTICLE_CLASS_ID, ref data, 4);
				addNameValue(SBConsts.AMOUNT, ref data, 12);
				addNameValue(SBConsts.QUANTITY, ref data, 12);
				addNameValue(SBConsts.FUELLING_POINT_NO, ref data, 2);
				addNameValue(SBConsts.TEXT, ref data, 18);
			}
			if (number == "04")
			{
				if (size < 0x3B)
				{
					_packet[number] = "false";
					onError("Invalid 04 block size: " + size);
					return;
				}
				addNameValue(SBConsts.POSNR, ref data, 4);
				addNameValue(SBConsts.SPECIAL_TEXT, ref data, 50);
			}
		}

		/// <summary>
		/// Takes the first length chars, drops NUL padding, XML-escapes them through InnerText
		/// ("A&amp;B" is stored as "A&amp;amp;B") and shortens value by ref, which keeps the
		/// formatted XML in sendXml loadable.
		/// </summary>
		private void addNameValue(string name, ref string value, int length)
		{
			string s_value = value.Substring(0, length).Replace("\0","");
			XmlDocument doc = new XmlDocument();
			XmlElement el = doc.CreateElement("value");
			el.InnerText = s_value;
			_packet[name] = el.InnerXml;
			value = value.Substring(length);
		}
		#endregion

		private void response(byte[] data)
		{
			if (OnResponse != null)
				OnResponse.Invoke(this, new ResponseEventArgs(data));
		}

		/// <summary>
		/// Outside a frame only the last byte counts: ENQ starts buffering, EOT is ignored, and
		/// anything else is reported.
		/// </summary>
		public void ProcessData(byte[] data, PluginAdditionalInfo info)
		{
			if (_fillingBuffer)
			{
				addDataToBuffer(data);
				return;
			}

			if (data[data.Length - 1] == SBConsts.ENQ)
			{
				_fillingBuffer = true;
				response(new byte[] { SBConsts.DLE, SBConsts.B0 });
				return;
			}
			if (data[data.Length - 1] == SBConsts.EOT)
			{
				return;
			}

			string sequenceText = string.Empty;
			foreach(byte b in data)
			{
				// Bytes are written in unpadded uppercase hex, so 0x05 and 0x1A appear as "5 1A ".
				sequenceText += string.Format("{0:X} ", b);
			}
			onError("Unknown byte sequence: " + sequenceText);
		}

		public event EventHandler<DataReadyEventArgs> OnDataReady;

		public event EventHandler<ResponseEventArgs> OnResponse;

		public event EventHandler<PosErrorEventArgs> OnPosError;

		/// <summary>
		/// With no OnPosError subscriber the error is dropped and processing goes on.
		/// </summary>
		private void onError(string description)
		{
			if (OnPosError != null)
				OnPosError(this, new PosErrorEventArgs(new Exception(description)));
		}

		public string GetPluginType()
		{
			return "ScheidtBachmann";
		}

		public string GetFullDescription()
		{
			return "Implementation of the ScheidtBachmann protocol (ISO 1745)";
		}
	}
}
