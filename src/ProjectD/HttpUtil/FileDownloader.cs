/*
 * Downloads a URL to a local file with resume support, keeping the partial data in a ".download"
 * file and the server's ETag in an ".etag" file beside the target path. DownloadFile registers one
 * downloader per target path in a static table, and the entry is removed when the download
 * completes or fails. StartDownload decides between a ranged resume request and a fresh one.
 * BestHTTP then calls _OnResponse repeatedly, which appends streamed fragments to the temp file,
 * reports progress, and finally renames the temp file to the target path.
 */
using System;
using System.IO;
using BestHTTP;
using System.Collections.Generic;

namespace Telreto.ProjectD.HttpUtil
{
	public class FileDownloader
	{
		String _url; //下载的url
		String _filePath; //下载文件的路径
		String _etagPath;  //下载文件的etag路径 作用 检测文件是否过期
		String _tmpPath; //下载文件的临时文件路径
		OnProgress _onProgress; //下载进度
		OnComplete _onCompete; //下载完成
		OnFailed _onFailed; //下载失败
		
		FileDownloader(string url, string path, OnProgress onProgress, OnComplete onComplete,OnFailed onFailed)
		{
			_url = url;
			_filePath = path;
			_etagPath = path + ".etag";
			_tmpPath = path + ".download";
			_onProgress = onProgress;
			_onCompete = onComplete;
			_onFailed = onFailed;
		}
		/// <summary>
		/// Keyed by target path, so while a path is in the table a second DownloadFile call for it
		/// fails at once instead of sharing the file.
		/// </summary>
		static Dictionary<string,FileDownloader> _downloaderTable = new Dictionary<string, FileDownloader>();
		public static void DownloadFile(string url, string path, OnProgress onProgress, OnComplete onComplete,OnFailed onFailed)
		{
			if (_downloaderTable.ContainsKey(path))
			{
				onFailed(path + " is downloading file");
				return;
			}
		    FileDownloader fileDownloader = new FileDownloader(url,path,onProgress,onComplete,onFailed);
			fileDownloader.StartDownload();
		    _downloaderTable[path] = fileDownloader;
		}

	    bool _isResponseHeaderProceed; //是否已经处理了httpResponse的头文件 如果没有处理需要检查文件是否过期 然后清理相关数据
		bool _isResume; //是否是续传
		bool _isRangeRejected; //服务器返回的部分内容无法续传
		/// <summary>
		/// Runs on every completion or failure path, so the same path can be downloaded again
		/// afterwards.
		/// </summary>
		void RemoveTableCache()
		{
			_downloaderTable.Remove(_filePath);
		}
		
		void _OnComplete()
		{
			RemoveTableCache();
			_onCompete(_filePath);
		}

		void _OnFailed(string msg)
		{
			RemoveTableCache();
			_onFailed(msg);
		}
		 /// <summary>
		 /// Resumes only when both the temp file and the ETag file exist and the ETag reads back
		 /// non-null. It then requests bytes from the current temp size onward, with If-Match
		 /// carrying the stored ETag. Otherwise it deletes the target, temp and ETag files and
		 /// starts over. After a finished download only the ETag file is left, so a new call
		 /// deletes the finished file and downloads it again.
		 /// </summary>
		 public void StartDownload()
        {
			HTTPRequest httpRequest = new HTTPRequest(new Uri(_url), _OnResponse);
            string etag = null;
		    if (_CanResume())
		    {
		        if ((etag = _GetEtag()) != null)
		        {
		            httpRequest.SetRangeHeader((int)_ResumeFileSize());
                    httpRequest.SetHeader("If-Match",etag);
		            _isResume = true;
		        }
				else
				{
					_CleanFiles();
				}
		    }
			else
			{
				_CleanFiles();
			}
            
            httpRequest.UseStreaming = true;
            httpRequest.DisableCache = true;
            httpRequest.Send();
        }

	    /// <summary>
	    /// Runs once per download. On a resume, the local data is discarded and the new ETag stored
	    /// when the server sends no range, a range starting at byte 0, or a different ETag. If a
	    /// range starting past 0 comes back with a different ETag, the download is marked rejected,
	    /// and its body is ignored. For example, a plain 200 reply with no range clears the files,
	    /// and the fresh body is then appended to an empty temp file.
	    /// </summary>
	    void _ProcessHeader(HTTPResponse resp)
	    {
            //处理服务器返回的Head 检测是够存在数据过期问题
            var etag = resp.GetFirstHeaderValue("etag");
            if (!_isResume)
            {
                if (etag != null)
                {
                    _WriteEtag(etag);
                }
                _isResponseHeaderProceed = true;
                return;
            }
		    
            var httpRange = resp.GetRange();
            // 是否是续传
            if (httpRange == null || httpRange.FirstBytePos == 0 || _GetEtag() != etag)
            {
                _CleanFiles();
                if (etag != null)
                {
                    _WriteEtag(etag);
                }
                _isRangeRejected = httpRange != null && httpRange.FirstBytePos != 0;
            }
	        _isResponseHeaderProceed = true;
	    }
		
        void _ProcessResponse(HTTPResponse resp)
        {
            //处理服务器返回的Head 检测是够存在数据过期问题
	        if (!_isResponseHeaderProceed)
            {
                _ProcessHeader(resp);
            }
            if (_isRangeRejected) return;

			List<byte[]> fragments = resp.GetStreamedFragments();
            
            // Stays -1 when this callback carries no fragments; otherwise it is the temp file's
            // length after appending, which includes bytes kept from an earlier resumed run.
            long fileSize = -1;
		    if (fragments != null)
		    {
				fileSize = _ProcessDownloadFragments(fragments);
		    }
            var httpRange = resp.GetRange();
            // 是否是续传
            if (httpRange == null)
            {
                //获取总文件大小
			    string content_length = resp.GetFirstHeaderValue("content-length");
                if (content_length != null)
                {
                    var total_size = Int64.Parse(content_length);
                    // With no fragments in this callback, progress is reported as total of total.
                    fileSize = fileSize == -1 ? total_size : fileSize;
                    _onProgress(fileSize,total_size);
                }
            }
            else
            {
                fileSize = fileSize == -1? httpRange.ContentLength : fileSize;
			    _onProgress(fileSize, httpRange.ContentLength);
            }
        }

        /// <summary>
        /// Processing and successful Finished callbacks both write data, and only the Finished one
        /// with streaming done renames the file. Server errors and request errors delete all local
        /// files. Aborts and timeouts keep the temp and ETag files, so a later call can resume.
        /// </summary>
        void _OnResponse(HTTPRequest req, HTTPResponse resp)
        {
            switch (req.State)
            {
                case HTTPRequestStates.Processing:
				    _ProcessResponse(resp);
                    break;
                case HTTPRequestStates.Finished:
                    if(resp.IsSuccess)
                    {
					    _ProcessResponse(resp);
                        if (resp.IsStreamingFinished)
                        {
	                        if (_isRangeRejected)
	                        {
		                        _OnFailed("partial content does not match local data");
	                        }
	                        else
	                        {
		                        _CompleteDownload();
	                        }
                        }
                    }
                    else
                    {
						_CleanFiles();
                        string errMsg = string.Format("server error : {0}-{1} messge: {2}",resp.StatusCode,resp.Message,resp.DataAsText);
                        _OnFailed(errMsg);
                    }
                    break;
                case HTTPRequestStates.Error:
					_CleanFiles();
				    string errString = "error : ";
				    if (req.Exception != null)
				    {
					    errString += req.Exception.Message + "\n";
					    errString += req.Exception.StackTrace;
				    }
				    else
				    {
					    errString += "No Exception";
				    }
					_OnFailed(errString);
                    break;
                case HTTPRequestStates.Aborted:
					_OnFailed("aborted");
                    break;
                case HTTPRequestStates.ConnectionTimedOut:
					_OnFailed("timeout");
                    break;
                case HTTPRequestStates.TimedOut:
					_OnFailed("timeout");
                    break;
            }
        }

		long _ProcessDownloadFragments(List<byte[]> fragments)
		{
            // Append mode keeps the bytes from earlier callbacks and earlier runs, so Position
            // equals the whole temp file's length.
            using (FileStream fileStream = new FileStream(_tmpPath,FileMode.Append))
            {
                foreach (var fragment in fragments)
                {
                    fileStream.Write(fragment,0,fragment.Length);
                }
                return fileStream.Position;
            }
		}

        void _CompleteDownload()
        {
            File.Move(_tmpPath, _filePath);
	        _OnComplete();
        }
		
        long _ResumeFileSize()
        {
            FileInfo fileInfo = new FileInfo(_tmpPath);
            return fileInfo.Length;
        }

        void _WriteEtag(string etag)
        {
            using (StreamWriter sw = new StreamWriter(_etagPath))
            {
                sw.Write(etag);
            }
        }
        /// <summary>
        /// Returns the whole file text, or null only when the file does not exist.
        /// </summary>
        string _GetEtag()
        {
            if(!File.Exists(_etagPath)) return null;

            using (StreamReader sr = new StreamReader(_etagPath))
            {
                return sr.ReadToEnd();
            }
        }
        bool _CanResume()
        {
            if (!File.Exists(_tmpPath)) return false;
            if (!File.Exists(_etagPath)) return false;
            return true;
        }

        void _CleanFiles()
        {
            if (File.Exists(_filePath)) File.Delete(_filePath);
            if (File.Exists(_tmpPath)) File.Delete(_tmpPath);
            if (File.Exists(_etagPath)) File.Delete(_etagPath);
        }
    }
}
