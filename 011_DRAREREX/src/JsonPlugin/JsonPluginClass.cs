/*
 * Converts a UTF-8 JSON object of string fields into an XML transaction block and raises
 * OnDataReady with the caller's terminal; any failure along the way is caught and raised as
 * OnPosError instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ForwardContracts;
using DRAREREX.Misc;
using JSON.Namespace;

namespace JsonPlugin {
	public class JsonPluginClass : IPosPlugin2 {
		private const string TRANSACTION_BLOCK = "TransactionBlock";
		public JsonPluginClass() {
		}

		#region IBasePosPlugin Members

		public string GetPluginType() {
			return "JsonPlugin";
		}

		public string GetFullDescription() {
			return "JsonPlugin";
		}

		public void ProcessData(byte[] data, PluginAdditionalInfo info) {
			try {
				// Without a subscriber or additional info, the message is dropped unread.
				if ((OnDataReady != null) && (info != null)) {
					var jsonString = Encoding.UTF8.GetString(data);
					var jsonDict = jsonString.FromJson<Dictionary<string, string>>();
					// Each JSON key becomes an element name, so a key that is not a valid XML name
					// makes XElement throw and ends in OnPosError.
					var xElement = new XElement(TRANSACTION_BLOCK,
					jsonDict
						.Select(kv => new XElement(kv.Key, kv.Value)));
					var xDoc = new XmlDocument();
					xDoc.LoadXml(xElement.ToString());
					OnDataReady(this, new DataReadyEventArgs(info.Terminal, xDoc, null));
				}
			} catch (Exception ex) {
				DRAREREX.Misc.CSU.Call(this, OnPosError, new PosErrorEventArgs(ex));
			}
		}

		public event EventHandler<DataReadyEventArgs> OnDataReady;
		public event EventHandler<ResponseEventArgs> OnResponse;
		public event EventHandler<PosErrorEventArgs> OnPosError;

		#endregion

	}
}
