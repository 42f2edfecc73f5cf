/*
 * Pairs a function number with a handler. Call writes the FunctionNumber and FunctionCode
 * elements, runs the handler to add its fields, then appends check_number when the handler returns
 * a non-empty value. FunctionNumber is written first because some handlers overwrite it.
 */
using System;
using System.Xml;

namespace AlohaSpyPlugin
{
    public delegate string OnProcessDelegate(XmlDocument doc, XmlNode rootNode, string msg);

    public class ProcessElement
    {
        protected string _FunctionNumber;
        protected OnProcessDelegate _OnProcessDelegate;

        public ProcessElement(string FunciontNumber, OnProcessDelegate OnProcessDelegateFunc)
        {
            // A null or empty number is rejected here; the delegate itself is not checked.
            if (String.IsNullOrEmpty(FunciontNumber))
                throw new ArgumentNullException("FunciontNumber");

            _FunctionNumber = FunciontNumber;
            _OnProcessDelegate = OnProcessDelegateFunc;
        }

        public void Call(XmlDocument doc, XmlNode rootNode, string msg, string functionId)
        {
            XmlNode functionNumberNode = rootNode.AppendChild(doc.CreateElement(AlohaXmlParams.FUNCTIONNUMBER));
            functionNumberNode.InnerText = _FunctionNumber;

            XmlNode functionCodeNode = rootNode.AppendChild(doc.CreateElement(AlohaXmlParams.FUNCTIONCODE));
            functionCodeNode.InnerText = functionId;

            string check_number = _OnProcessDelegate(doc, rootNode, msg);

            // An empty return, such as before any check has been selected, omits the check_number
            // element entirely.
            if (!String.IsNullOrEmpty(check_number))
            {
                XmlNode checkNumberNode = rootNode.AppendChild(doc.CreateElement(AlohaXmlParams.CHECKNUMBER));
                checkNumberNode.InnerText = check_number;
            }
        }
    }
}
