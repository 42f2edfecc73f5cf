/*
 * Sends one synchronous HTTP request per call and returns the response body as text. Headers are
 * built once in the constructor and reused for every request. GET appends the parameters as a
 * query string; POST writes them as a UTF-8 body. Each request and response is passed to
 * onEventLog, and a caught exception is logged and turned into an empty result.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;

namespace HttpHelper
{
    public class SimpleHttpRequester
    {
        // Делегат логгирования
        public delegate void OnMessageLog(string logStr);
        // Событие логгирования
        public event OnMessageLog onEventLog;

        private WebHeaderCollection m_headers;
        private HttpBaseParams m_params;

        public SimpleHttpRequester(HttpBaseParams _params)
        {
            // Сохраняем базовые параметры для формирования запросов
            m_params = _params;
            // Формируем доп. параметры (Header)
            if(m_params != null && _params.additionalHeaders.Count > 0)
            {
                // Создаем коллекцию заголовков
                m_headers = new WebHeaderCollection();
                // Переносим в коллекцию заголовков пары (ключ-значение)
                foreach (KeyValuePair<string, string> pair in _params.additionalHeaders)
                {
                    m_headers.Add(pair.Key, pair.Value);
                }
            }
        }

        public string SendRequest(string urlMethod, RequestParams _params)
        {
            try
            {
                // Only GET puts the parameters in the URL: the path get-purchases with parameters
                // a=1 becomes get-purchases?a=1. The result is appended directly to baseUrl, so
                // baseUrl must end with whatever separator the path needs.
                string url = (_params.method == "GET") ? urlMethod + "?" + _params.parameters : urlMethod;
                // Создаем запрос, устанавливаем параметры
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_params.baseUrl + url);
                // Указать метод отправки параметров (POST / GET)
                request.Method = _params.method;
                // Если указаны то, указываем параметры заголовка запроса
                if (m_headers != null)
                {
                    // The same header collection instance is assigned to every request; a stored
                    // timeout of 0 falls back to 10000 ms below.
                    request.Headers = m_headers;
                }
                // Таймаут запроса
                request.Timeout = (m_params.timeout == 0) ? 10000 : m_params.timeout;

                // Если метод запроса POST, то записываем параметры в поток HTTP запроса
                if (_params.method == "POST")
                {
                    // Тип контента
                    byte[] dataStream = Encoding.UTF8.GetBytes(_params.parameters);
                    request.ContentType = _params.contentType;
                    // ContentLength is the UTF-8 byte count, not the character count, and must be
                    // set before the body stream is opened.
                    request.ContentLength = dataStream.Length;
                    using (Stream newStream = request.GetRequestStream())
                    {
                        newStream.Write(dataStream, 0, dataStream.Length);
                        newStream.Close();
                    }
                }

                // Логируем http запрос	
                onEventLog($"Http request: url={request.RequestUri.ToString()}, param={_params.parameters}");
                // Отправляем запрос и получаем ответ (формат Json строки)
                string responseStr = string.Empty;
                // GetResponse throws a WebException on error status codes, so such replies end in
                // the catch and return an empty string.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        // Built without an encoding, StreamReader decodes as UTF-8 unless a byte
                        // order mark says otherwise, whatever charset the response declares.
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            responseStr = reader.ReadToEnd();
                        }
                    }
                }
                // Логируем http ответ	
                onEventLog($"Http response: {responseStr}");
                return responseStr;
            }
            catch(Exception ex)
            {
                // Only the message is logged, and the caller receives the same empty string it
                // would get for an empty reply body.
                onEventLog($"Error HttpRequest: {ex.Message}");
            }
            return string.Empty;
        }
    }
}
