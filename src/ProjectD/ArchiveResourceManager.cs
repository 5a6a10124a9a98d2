/*
 * Serves resources out of zip archives stored under a "res" folder in the persistent data path.
 * When a path is not in any open archive, it falls back to the built-in resources. TryOpenArchive
 * opens an archive under its resource type and indexes every file entry by name in one shared
 * table, and TryLoadText looks paths up through that table. An archive's version code combines a
 * CRC32 of the whole file with the low byte of the "version" value in its own version.json.
 * DownloadArchive saves to the same path that opening and CRC reading use.
 */
using System.Collections.Generic;
using System.IO;
using fastJSON;
using Telreto.ProjectD.HttpUtil;
using UnityEngine;

namespace Telreto.ProjectD
{
    using ICSharpCode.SharpZipLib.Checksums;
    using ICSharpCode.SharpZipLib.Zip;

    // 패키지리소스관리자
    public class ArchiveResourceManager : BehaviourSingleton<ArchiveResourceManager>
    {
        public delegate void OnDownloadCompleted();                 // 파일다운로드 성공
        public delegate void OnDownloadFailed(string error);        // 파일다운로드 실패
        public delegate void OnDownloadProgress(long downSize, long totalSize);     // 파일다운로드 진행상태

        protected override void _OnAwake()
        {
            _RegisterPrerequisiteBehaviour();
        }

        protected override void _OnDestroy()
        {
            _UnregisterPrerequisiteBehaviour();
        }

        /// <summary>
        /// Each ZipFile here keeps its read-only FileStream open until TryCloseArchive removes it.
        /// </summary>
        private Dictionary<string, ZipFile> _archiveTable = new Dictionary<string, ZipFile>();      // key - ZipFile
        /// <summary>
        /// Keys are entry names inside the zip, shared across all open archives, so when two
        /// archives hold the same name the one opened last wins.
        /// </summary>
        private Dictionary<string, Pair<ZipFile, ZipEntry>> _resTable = new Dictionary<string, Pair<ZipFile, ZipEntry>>(); // table[리소스경로(key)] = {아카이브정보, 리소스정보}

        // 텍스트 읽기
        public bool TryLoadText( string textPath, out string outText )
        {
            // Overload that adds no built-in directory prefix for the fallback lookup.
            return TryLoadText( textPath, out outText, string.Empty );
        }

        public bool TryLoadText(string textPath, out string outText, string builtInDir)
        {
            // A null stream is allowed in a using block; Dispose is simply skipped.
            using (Stream stream = _GetResourceStream(textPath))
            {
                if (stream == null)          // 아카이브 리소스에서 못가져왔으면 기본 리소스에서 다시 로딩한다.
                {
                    // builtInDir is applied only here; the archive lookup uses textPath as given.
                    // For example, builtInDir "Data" and "version.json" give the archive key
                    // "version.json" and the built-in path "Data/version.json".
                    return ResourceManager.Instance.TryLoadText(Path.Combine(builtInDir, textPath), out outText);
                }

                StreamReader streamReader = new StreamReader(stream);
                outText = streamReader.ReadToEnd();

                return true;
            }
        }

        #region 아카이브 열기/닫기
        // 아카이브를 연다
        public bool TryOpenArchive(string resType)
        {
            // Returning early skips re-indexing, so entries that a later archive took over stay
            // with that archive.
            if( IsArchiveOpened( resType ) )        // 이미 연 아카이브는 다시 열지 않는다.
            {
                return true;
            }

            string archivePath = _GetArchivePath(resType);
            if (File.Exists(archivePath) == false)      // 파일을 찾을 수 없다.
            {
                return false;
            }

            // The stream is not disposed here, because the ZipFile registered below keeps reading
            // from it.
            FileStream fs = new FileStream(archivePath, FileMode.Open, FileAccess.Read);            // 파일 스트림을 생성
            ZipFile zipFile = new ZipFile(fs);                                                      // 아카이브를 오픈

            _archiveTable[resType] = zipFile;                                                                // 오픈한 아카이브는 등록한다.
            foreach( object obj in zipFile )
            {
                ZipEntry entry = obj as ZipEntry;
                // Directory entries are skipped, so only file names become lookup keys.
                if (entry.IsFile)
                {
                    // This overwrites any mapping of the same name from an archive opened earlier.
                    _resTable[entry.Name] = new Pair<ZipFile, ZipEntry>( zipFile, entry );
                }
            }            

            return true;
        }

        // 아카이브를 닫는다.
        public bool TryCloseArchive(string resType)
        {
            // An unknown type changes nothing and reports false.
            if (!_archiveTable.ContainsKey(resType))
            {
                return false;
            }

            ZipFile archive = _archiveTable[resType];
            foreach( object obj in archive )
            {
                ZipEntry entry = obj as ZipEntry;
                Pair<ZipFile, ZipEntry> owner;
                // The owner check keeps names that a later archive took over. If A and B both hold
                // "a.txt" and B was opened last, closing A leaves "a.txt" pointing to B. Closing B
                // removes it instead of restoring A's entry.
                if (entry.IsFile && _resTable.TryGetValue(entry.Name, out owner) && owner.First == archive)
                {
                    _resTable.Remove(entry.Name);
                }
            }

            _archiveTable.Remove(resType);
            // Entries are dropped before Close, so the table never points into a closed archive.
            archive.Close();

            return true;
        }

        // 아카이브가 열려 있는지 체크
        public bool IsArchiveOpened( string resType )
        {
            return _archiveTable.ContainsKey(resType);
        }

        // 다운로드된 패키지가 로컬에 존재하는가?
        public bool IsExistArchive( string resType )
        {
            // Checks only the file on disk, whether or not the archive is open.
            string archivePath = _GetArchivePath( resType );

            return File.Exists(archivePath);
        }

        // 패키지 리소스 버전 : (crc32) << 8 + (res_ver)
        public bool TryGetArchiveVersion( string resType, out long verCode )
        {
            // Every failure path leaves -1.
            verCode = -1;

            if (!IsExistArchive(resType))
            {
                return false;
            }

            // (crc)
            long crc = GetCrc32OfArchive(resType);

            // (res_ver)
            if( !IsArchiveOpened( resType ) && !TryOpenArchive( resType ))
            {
                // If the archive had to be opened here, it stays open and indexed afterwards.
                return false;
            }
            long rowProtoVer;
            // version.json is read from this archive only.
            if (!_TryGetRowProtoVersion(_archiveTable[resType], out rowProtoVer))  // 아카이브 리소스의 버전
            {
                return false;
            }

            // Only the low byte of the version is kept. With crc 0x1234ABCD and version 0x0105 the
            // code is 0x1234ABCD05, so versions 5 and 261 give the same code.
            verCode = (crc << 8) + (rowProtoVer & 0x00FF);

            return true;
        }

        /// <summary>
        /// Reads version.json straight from the given archive instead of the shared table, so a
        /// same-named entry in another open archive cannot answer for it.
        /// </summary>
        private bool _TryGetRowProtoVersion(ZipFile archive, out long protoVer)
        {
            protoVer = -1;
            ZipEntry entry = archive.GetEntry("version.json");
            if (entry == null)
            {
                return false;
            }

            // A missing entry key, a parse result that is not a dictionary, or a value that is not
            // a boxed long all throw inside the try and turn into false.
            try
            {
                using (Stream stream = archive.GetInputStream(entry))
                {
                    string jsonText = new StreamReader(stream).ReadToEnd();
                    Dictionary<string, object> verDic = fastJSON.JSON.Parse(jsonText) as Dictionary<string, object>;
                    protoVer = (long)verDic["version"];
                    return true;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        // 아카이브의 Json 버전 가져오기
        public bool TryGetRowProtoVersion(out long protoVer)
        {
            // Unlike the private overload, this goes through TryLoadText. The version comes from
            // whichever open archive last indexed version.json, or from the built-in resources.
            protoVer = -1;

            string jsonText = null;
            if( !TryLoadText("version.json", out jsonText ) )
            {
                return false;
            }

            try
            {
                Dictionary<string, object> verDic = fastJSON.JSON.Parse(jsonText) as Dictionary<string, object>;
                protoVer = (long)verDic["version"];
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        #endregion

        #region 패키지 파일 다운 로딩
        // 리소스 패키지를 다운로드 받는다.
        public void DownloadArchive( string url, string resType, 
            OnDownloadCompleted onCompleted, OnDownloadProgress onProgress, OnDownloadFailed onFailed )
        {
            // The target path matches the one that TryOpenArchive and GetCrc32OfArchive read.
            string savePath = _GetArchivePath(resType);
            string saveDirPath = Path.GetDirectoryName(savePath);
            if (!Directory.Exists(saveDirPath))
            {
                Directory.CreateDirectory(saveDirPath);
            }

            // The callbacks are invoked without null checks, so each must be non-null when its
            // event occurs; the completed file path is dropped.
            FileDownloader.DownloadFile(url, savePath,
                (long downSize, long totalSize) =>
                {
                    onProgress(downSize, totalSize);
                },
                (string filepath) =>
                {
                    onCompleted();
                },
                (string error) =>
                {
                    onFailed(error);
                });

        }

        #endregion

        #region crc
        // 아카이브 파일(리소스 패키지)의 CRC값
        public long GetCrc32OfArchive( string resType )
        {
            // Hashes the whole file in 2048-byte chunks; the file must exist, or File.OpenRead
            // throws.
            string filePath = _GetArchivePath( resType );
            Crc32 crc = new Crc32();

            using ( FileStream fs = File.OpenRead( filePath))
            {
                using(BinaryReader br = new BinaryReader(fs ))
                {
                    int bufferSize = 2048;
                    byte[] data = new byte[bufferSize];
                    while( true)
                    {
                        int readSize = br.Read(data, 0, bufferSize);
                        crc.Update(data, 0, readSize);
                        // The loop stops at the first short read. A 5000-byte file reads 2048,
                        // 2048 and 904 bytes. A 4096-byte file ends with one zero-length update.
                        if( readSize < bufferSize)
                        {
                            break;
                        }
                    }
                }
            }

            // Crc32.Value holds the 32-bit checksum in a long, so it is never negative.
            return crc.Value;
        }
        #endregion

        // _resTable[filepath] => ArchiveFile
        private Stream _GetResourceStream(string filepath)
        {
            // Null tells TryLoadText to fall back to built-in resources.
            if (!_resTable.ContainsKey(filepath))
            {
                return null;
            }
            
            Pair<ZipFile, ZipEntry> archiveFile = _resTable[filepath];
            
            // Each call opens a new entry stream, and the caller must dispose it.
            return archiveFile.First.GetInputStream(archiveFile.Second);
        }

        private string _GetArchivePath( string resType )
        {
            return _GetArchiveSavePath(resType);
        }

        // 아카이브의 저장 경로
        private string _GetArchiveSavePath( string filename )
        {
            // For example, resType "ui.zip" gives persistentDataPath/res/ui.zip; the resource type
            // is used directly as the file name.
            return Path.Combine(Application.persistentDataPath, Path.Combine("res", filename));
        }
    }
}
