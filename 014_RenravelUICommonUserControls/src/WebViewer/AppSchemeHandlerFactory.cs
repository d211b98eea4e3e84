/*
 * Serves files from local disk to an embedded CEF browser for the custom renravel scheme. The
 * factory makes a new ResourceHandler for every request, so the file name, length and read
 * position belong to one request only. CEF calls Open first, which turns the URL into a Windows
 * path. It then calls GetResponseHeaders, which checks that the file exists and records its
 * length. After that it calls Read again and again until Read returns false. The special name
 * "callback" gives an empty 200 answer and no body.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Interop;
using Xilium.CefGlue;
using System.Windows;

namespace Renravel.UI.Common.UserControls.WebViewer
{
    internal sealed class AppSchemeHandlerFactory : CefSchemeHandlerFactory
    {
        #region Override

        protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, String schemeName, CefRequest request)
        {
            return new ResourceHandler();
        }

        #endregion Override

        #region ResourceHandler

        private class ResourceHandler : CefResourceHandler
        {
            #region Static fields and constants

            private static readonly Regex FilenameRegex = new Regex(@"^renravel:\/+([^?#]+)\??.*#?.*$");

            #endregion Static fields and constants

            #region Instance fields

            private Boolean _hasWritenCompletely;
            private Int64 _currentResponseLength;
            private String _fileName;
            private Int32 _currentRetrievedPosition;

            #endregion Instance fields

            #region Override

            protected override Boolean Open(CefRequest request, out Boolean handleRequest, CefCallback callback)
            {

                // Open assumes this path is a local file name; all later steps work on this
                // string.
                _fileName = FilenameRegex.Replace(request.Url, "$1");

                // Following the example, "C:/Content/app.js" becomes "C:\Content\app.js" after
                // decoding and slash replacement.
                _fileName = HttpUtility.UrlDecode(_fileName).Replace("/", "\\");

                // When a path holds more than one drive prefix, only the part from the last one is
                // kept. For example, "C:\Content\C:\Data\x.png" matches at 0 and 11, and the
                // result is "C:\Data\x.png".
                var occurrences = Regex.Matches(_fileName, @"C:\\");
                if(occurrences.Count > 1)
                {
                    var split = new System.Collections.Generic.List<string>();

                    foreach (Match m in occurrences)
                    {
                        split.Add(_fileName.Substring(m.Index));
                    }

                    _fileName = split.Count > 1 ? split.Last() : String.Empty;
                }

                // Only paths under C:\Content that are not .html pages are run through RemoveAll
                // with the drive pattern.
                if (!_fileName.EndsWith(".html") && _fileName.StartsWith(@"C:\Content"))
                {
                    _fileName = _fileName.RemoveAll(@"C:\\");
                }

                // The request is always taken and continued at once; whether the file exists is
                // only checked in GetResponseHeaders.
                handleRequest = true;
                callback.Continue();
                return true;
            }

            protected override void GetResponseHeaders(CefResponse response, out Int64 responseLength, out String redirectUrl)
            {
                if (File.Exists(_fileName))
                {
                    var info = new FileInfo(_fileName);
                    // This length is kept so Read can tell when the last byte has been sent.
                    _currentResponseLength = info.Length;
                    responseLength = _currentResponseLength;

                    response.MimeType = MimeTypeHelper.GetMimeType(Path.GetExtension(_fileName));
                    response.Status = 200;

                    // Scripts get a no-cache header, so a changed script on disk is fetched again.
                    // Other file types keep the default caching.
                    if (response.MimeType.Contains("javascript"))
                    {
                        response.SetHeaderMap(new NameValueCollection
                        {
                            {"Cache-Control", "no-cache"}
                        });
                    }

                    response.StatusText = "OK";
                }
                else if (_fileName == "callback")
                {
                    response.Status = 200;
                    response.StatusText = "OK";
                    responseLength = 0;
                }
                else
                {
                    // The missing path is shown in the status text, and the response has no body.
                    response.Status = 404;
                    response.StatusText = _fileName + " not found";
                    responseLength = 0;
                }

                redirectUrl = null;
            }

            protected override Boolean Skip(Int64 bytesToSkip, out Int64 bytesSkipped, CefResourceSkipCallback callback)
            {
                // Skipping is not supported: no bytes are reported skipped, and false is returned.
                bytesSkipped = 0;
                return false;
            }

            protected override Boolean Read(IntPtr dataOut, Int32 bytesToRead, out Int32 bytesRead, CefResourceReadCallback callback)
            {
                // Read returns false, which ends the body, once the whole file has been sent, when
                // CEF asks for no bytes, or for the body-less "callback" answer.
                if (_hasWritenCompletely || bytesToRead <= 0 || _fileName == "callback")
                {
                    bytesRead = 0;
                    return false;
                }

                try
                {
                    var buffer = new Byte[bytesToRead];
                    // The file is opened again on each call and closed before returning, so no
                    // stream stays open between reads. The position field is what carries progress
                    // from one call to the next.
                    using (var sourceStream = File.OpenRead(_fileName))
                    {
                        sourceStream.Seek(_currentRetrievedPosition, SeekOrigin.Begin); //需要根据seek来移动流的当前位置
                        bytesRead = sourceStream.Read(buffer, 0, bytesToRead); //此处的bytesRead 的值为实际读取到的字节数

                        _currentRetrievedPosition += bytesRead; //移动读取到的位置的指针，下次从该位置开始读取
                        // For a 10,000-byte file read in 4,096-byte chunks, the position goes
                        // 4096, 8192, 10000. The third call sets the flag, and the fourth call
                        // returns false.
                        if (_currentRetrievedPosition == _currentResponseLength)  //判断是否读取完毕
                        {
                            _hasWritenCompletely = true;
                        }
                    }

                    System.Runtime.InteropServices.Marshal.Copy(buffer, 0, dataOut, bytesRead);
                }
                catch (DirectoryNotFoundException)
                {
                    // If the file is gone between the header check and the read, zero bytes are
                    // reported and the call still continues with true.
                    bytesRead = 0;
                }
                catch (FileNotFoundException)
                {
                    bytesRead = 0;
                }

                callback.Continue(bytesRead);
                return true;

            }

            /// <summary>
            /// Nothing is held between calls, so there is nothing to release on cancel.
            /// </summary>
            protected override void Cancel()
            {
            }

            #endregion Override
        }

        #endregion ResourceHandler
    }
}
