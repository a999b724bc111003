/*
 * Runs one HTTP GET with the async Begin/End pattern and reports the outcome through a callback.
 * SendHTTPRequest sets WAITING_ANSWER and starts the request. RequestResponse then opens the
 * response stream, and ReadCallback keeps reading 1024-byte blocks into a string until the stream
 * ends. _CloseSetStateAndCbk closes the response, sets the final state and calls the callback with
 * the text or null.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace velralix
{
    public class fgNetRequest
    {
        public ENetState NetState
        {
            get
            {
                return _net_state;
            }
        }

        private const int READ_LENGTH = 1024;
        /// <summary>
        /// One buffer serves every read. Each read is started only after the previous one has
        /// finished, so reads never overlap on it.
        /// </summary>
        private byte[] _read_buffer = new byte[READ_LENGTH];
        private ENetState _net_state;
        private fgNetRequestCallback _cbk;
        private object _user;
        private StringBuilder _raw_read_data;
        private HttpWebRequest _web_req = null;
        private Stream _response_stream = null;
        private WebResponse _web_response = null;
        private IAsyncResult _cur_async_result = null;

        public fgNetRequest()
        {
            _net_state = ENetState.NONE;
        }

        /// <summary>
        /// Clears the previous response fields before starting. Returns false when creating or
        /// starting the request throws, for example on a URL that cannot be parsed; by then the
        /// callback has already been called with ERROR_NOT_CONNECTED.
        /// </summary>
        public bool SendHTTPRequest(string url, fgNetRequestCallback cbk, object user)
        {
            try
            {
                _net_state = ENetState.WAITING_ANSWER;
                _user = user;
                _cbk = cbk;
                _response_stream = null;
                _web_response = null;
                _raw_read_data = null;

                // Escapes characters that are not allowed in a URI before parsing, so "a b"
                // becomes "a%20b".
                url = Uri.EscapeUriString(url);
                Uri uri = new Uri(url);

                _web_req = (HttpWebRequest)WebRequest.Create(uri);
                _web_req.UserAgent = fgGame.Get.GetNickName() + " " + fgGame.Get.GetVersion();
                _cur_async_result = _web_req.BeginGetResponse(RequestResponse, _web_req);
            }
            catch (Exception)
            {
                _CloseSetStateAndCbk(ENetState.ERROR_NOT_CONNECTED);
                return false;
            }

            return true;
        }

        private void RequestResponse(IAsyncResult ar)
        {
            try
            {
                // Callbacks from an earlier request are ignored once a newer request has replaced
                // _web_req. The request is known before BeginGetResponse returns, so a callback
                // that comes first is not lost.
                if (ar.AsyncState == _web_req)
                {
                    _raw_read_data = new StringBuilder();
                    _web_response = (HttpWebResponse)_web_req.EndGetResponse(ar);
                    _response_stream = _web_response.GetResponseStream();
                    _cur_async_result = _response_stream.BeginRead(_read_buffer, 0, READ_LENGTH, ReadCallback, this);
                }
            }
            catch (Exception)
            {
                _CloseSetStateAndCbk(ENetState.ERROR_NOT_CONNECTED);
            }
        }

        private void ReadCallback(IAsyncResult ar)
        {
            try
            {
                int rd = _response_stream.EndRead(ar);

                if (rd > 0)
                {
                    // Each block is decoded as ASCII, so bytes above 127 become '?'.
                    _raw_read_data.Append(System.Text.Encoding.ASCII.GetString(_read_buffer, 0, rd));

                    _cur_async_result = _response_stream.BeginRead(_read_buffer, 0, READ_LENGTH, ReadCallback, this);
                }
                else
                {
                    // End of stream: an empty body reports ERROR_NO_VALUE, anything else reports
                    // SUCCESS.
                    if (_raw_read_data.Length == 0)
                    {
                        _CloseSetStateAndCbk(ENetState.ERROR_NO_VALUE);
                    }
                    else
                    {
                        _CloseSetStateAndCbk(ENetState.SUCCESS);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading the body reports ERROR_SERVER_ERROR.
                _CloseSetStateAndCbk(ENetState.ERROR_SERVER_ERROR);
            }
        }

        /// <summary>
        /// The state is set before the callback runs, so the callback sees the final NetState. Text
        /// already read is passed even with an error state: a failure after two blocks delivers
        /// those blocks together with ERROR_SERVER_ERROR. The buffer is then cleared.
        /// </summary>
        private void _CloseSetStateAndCbk(ENetState ns)
        {
            if (_web_response != null)
                _web_response.Close();

            if (_response_stream != null)
                _response_stream.Close();

            _net_state = ns;

            _cur_async_result = null;

            if (_raw_read_data != null && _raw_read_data.Length != 0)
            {
                _cbk(_net_state, _raw_read_data.ToString(), _user);
                _raw_read_data.Clear();
            }
            else
            {
                _cbk(_net_state, null, _user);
            }
        }
    }
}
