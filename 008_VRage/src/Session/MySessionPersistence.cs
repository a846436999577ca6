/*
 * Stages a session's file changes before they reach the session folder. Writes and deletes are
 * recorded per relative path in m_fileStatus, and each write goes to a numbered temp file in a
 * CurrentSession folder under the user data path; reads of untouched paths fall back to the
 * committed folder. WriteAsync queues data per temp file id for a background worker, and Open,
 * MoveTempFile and the save paths flush that id first. A save takes a snapshot, which bumps
 * m_latestVersion so later writes get fresh temp files. It then copies temp files into the session
 * folder (or copies unmanaged files plus temp files into a new folder), removes deleted paths, and
 * commits by releasing the temp files of entries unchanged since the snapshot, with TrackingStream
 * deferring deletion until a file's last stream closes. Entities and groups are also routed to
 * registered persistence components by tag, by default or by explicit assignment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using VRage.Game.Entity;
using VRage.Collections;
using VRage.FileSystem;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.ParallelWorkers;
using VRage.Scene;
using VRage.Systems;
using VRage.Utils;

namespace VRage.Session
{
    public class MySessionPersistence : IMyScenePersistence
    {
        /// <summary>
        /// Pending change recorded for a path since its last successful commit: Modify points at a
        /// temp file holding the new contents, Delete hides the path from reads and removes it on
        /// save.
        /// </summary>
        public enum FileState : byte
        {
            Modify = 0,
            Delete = 1,
        }

        /// <summary>
        /// Per-path staging record: FileId names the temp file (NullFileId for deletes), and
        /// Version is the m_latestVersion value when the entry was last written or restamped;
        /// SetPathState and CommitSnapshot compare it with m_latestVersion to tell whether a
        /// snapshot already captured the entry.
        /// </summary>
        public struct FileInfo
        {
            public ulong FileId;
            public FileState State;
            public int Version;

            public override string ToString()
            {
                if (State == FileState.Modify)
                    return $"Modified ({FileId}, v{Version})";
                else
                    return $"Deleted (v{Version})";
            }
        }

        private enum FileAccessState
        {
            Unlocked,
            LockedRead,
            LockedWrite
        }

        /// <summary>
        /// Folder name under the user data path that holds temp files; it is emptied when the
        /// object is constructed and again in Unload.
        /// </summary>
        public const string TemporaryFolderPath = "CurrentSession";

        private readonly MySession m_session;
        private NamedLogger m_log;
        /// <summary>
        /// Committed session folder, kept with a trailing separator by TerminatePath;
        /// EnumerateFiles strips its length from full paths, and SaveAsFinished replaces it after a
        /// save to another folder.
        /// </summary>
        private string m_path;
        /// <summary>
        /// Keyed by normalized relative path; an entry exists only for paths changed since their
        /// last successful commit, and it overrides the disk for reads, existence checks and
        /// enumeration. Guarded by locking the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, FileInfo> m_fileStatus = new Dictionary<string, FileInfo>();
        /// <summary>
        /// Incremented once per snapshot in GetSnapshot.
        /// </summary>
        private int m_latestVersion;

        /// <summary>
        /// Data waiting to be serialized, keyed by temp file id; a later write to the same id
        /// replaces the earlier data, so only the newest object is written.
        /// </summary>
        private readonly Dictionary<ulong, object> m_pendingSerializationData = new Dictionary<ulong, object>();
        /// <summary>
        /// Order of ids for the background worker; an id can appear more than once, and ids whose
        /// data was already taken are skipped. Both collections are guarded by locking this queue.
        /// </summary>
        private readonly Queue<ulong> m_pendingSerialization = new Queue<ulong>();
        /// <summary>
        /// Id the background worker has dequeued and is writing, or NullFileId; FlushAsyncWrite
        /// spins on it to wait for an in-progress write.
        /// </summary>
        private ulong m_currentFile = NullFileId;
        /// <summary>
        /// Held by the worker for the whole of each temp file write, so an empty lock on it blocks
        /// until the current write finishes.
        /// </summary>
        private readonly object m_asyncWriteLock = new object();
        private RecurringWork m_persistWork;

        /// <summary>
        /// Open TrackingStream instances per temp file id, used to refuse copying while a writer is
        /// open and to defer deleting a released temp file until its last stream closes.
        /// </summary>
        private readonly Dictionary<ulong, OpenFile> m_fileStreams = new Dictionary<ulong, OpenFile>();
        private readonly HashSet<string> m_dataFolders = new HashSet<string>();
        private readonly List<IMyPersistenceComponent> m_persistenceComponents = new List<IMyPersistenceComponent>();
        private readonly Dictionary<IMyPersistenceComponent, int> m_persistenceComponentIndex = new Dictionary<IMyPersistenceComponent, int>();
        /// <summary>
        /// Tag to index in m_persistenceComponents; the first component that registers a tag keeps
        /// it.
        /// </summary>
        private readonly Dictionary<MyStringHash, int> m_perTagComponents = new Dictionary<MyStringHash, int>(MyStringHash.Comparer);
        /// <summary>
        /// Index of the default component, or -1 while none has been registered.
        /// </summary>
        private int m_defaultIndex = -1;
        /// <summary>
        /// Index of the component each registered entity was handed to, so removal and lookup reach
        /// that same component.
        /// </summary>
        private readonly Dictionary<EntityId, int> m_entityPersistence = new Dictionary<EntityId, int>(EntityId.Comparer);
        /// <summary>
        /// Index of the component each group is assigned to through SetForGroup.
        /// </summary>
        private readonly Dictionary<GroupId, int> m_groupPersistence = new Dictionary<GroupId, int>(GroupId.Comparer);

        /// <summary>
        /// When true, each TrackingStream records a stack trace at creation so ReportStreams can
        /// log where a blocking stream was opened.
        /// </summary>
        public static bool CheckWriteStreams = false;
        private readonly string m_temporaryPath;
        /// <summary>
        /// A long so Interlocked.Increment can be used; AllocateFile reinterprets the result as
        /// ulong.
        /// </summary>
        private long m_fileIdCounter = 0;
        /// <summary>
        /// Id 0 means no temp file: either an untracked read of the committed copy or a deleted
        /// path.
        /// </summary>
        private const ulong NullFileId = 0UL;
        /// <summary>
        /// Handle of the last asynchronous save; every save entry point refuses to start while it
        /// is incomplete.
        /// </summary>
        private WorkHandle m_currentWork;
        public DateTime LastPersisted;

        public event Action<Exception> SaveException;
        public event Action<bool> SaveComplete;

        /// <summary>
        /// The recurring work wraps ProcessAsyncWrite so WriteAsync can restart it on the
        /// background group. Files already in the temp folder are removed because m_fileStatus
        /// starts empty and no entry can refer to them.
        /// </summary>
        public MySessionPersistence(MySession session)
        {
            m_session = session;
            m_log = MyLog.DefaultLogger;
            m_path = MyFileSystem.TerminatePath(session.DataPath);
            m_persistWork = new RecurringWork(Work.ActionWork.Get(ProcessAsyncWrite), null);
            m_temporaryPath = Path.Combine(MyFileSystem.UserDataPath, TemporaryFolderPath);
            if (Directory.Exists(m_temporaryPath))
            {
                MyFileSystem.Clean(m_temporaryPath);
            }
            else
            {
                Directory.CreateDirectory(m_temporaryPath);
            }
        }

        /// <summary>
        /// Pending data is dropped before waiting, so a running worker finds the queue empty at its
        /// next dequeue; the temp folder is emptied only after the worker has stopped.
        /// </summary>
        public void Unload()
        {
            lock (m_pendingSerialization)
            {
                m_pendingSerialization.Clear();
                m_pendingSerializationData.Clear();
            }

            m_persistWork.Wait();
            MyFileSystem.Clean(m_temporaryPath);
        }

        public string BasePath { get { return m_path; } }

        /// <summary>
        /// Bypasses staging: the file lives directly in the committed folder, has no m_fileStatus
        /// entry and is not tracked, so SaveAs carries it to a new folder only as an unmanaged
        /// file.
        /// </summary>
        public Stream OpenUnversioned(string path, FileMode mode = FileMode.Create, FileAccess access = FileAccess.ReadWrite)
        {
            return File.Open(Path.Combine(m_path, path), mode);
        }

        public void DeleteUnversioned(string path)
        {
            File.Delete(Path.Combine(m_path, path));
        }

        public string GetPathUnversioned(string relativePath)
        {
            return Path.Combine(BasePath, relativePath);
        }

        /// <summary>
        /// A staged entry wins over the disk: a Modify entry counts as existing even before its
        /// temp file is written, and a Delete entry hides a committed file still on disk.
        /// </summary>
        public bool FileExists(string path)
        {
            path = NormalizePath(path);
            lock (m_fileStatus)
            {
                FileInfo info;
                if (m_fileStatus.TryGetValue(path, out info))
                {
                    return info.State != FileState.Delete;
                }
                return File.Exists(GetPathUnversioned(path));
            }
        }

        /// <summary>
        /// Reads resolve to the staged temp file when the path has an entry, otherwise to the
        /// committed copy; writes always get a temp file through SetPathState, so the committed
        /// copy is never written here. FlushAsyncWrite runs before opening so that a queued
        /// WriteAsync for the same temp file lands first, instead of being read as stale or later
        /// written over the caller's data.
        /// </summary>
        public Stream Open(string path, FileMode mode, FileAccess access = FileAccess.ReadWrite)
        {
            path = NormalizePath(path);
            FileShare shareMode;
            ulong fileId;
            if (access == FileAccess.Read)
            {
                // A path marked deleted yields null here, so File.Open throws instead of reading
                // the committed copy.
                path = GetPathRead(path, out fileId);
                shareMode = FileShare.Read;
            }
            else
            {
                path = GetPathWrite(path, out fileId);
                shareMode = FileShare.None;
            }
            FlushAsyncWrite(fileId);
            var file = File.Open(path, mode, access, shareMode);
            // Only temp files are wrapped; reads of committed files return the raw FileStream and
            // are not counted in m_fileStreams.
            if (fileId != NullFileId)
            {
                var trackingFile = new TrackingStream(fileId, file, this);
                TrackStream(trackingFile);
                return trackingFile;
            }
            return file;
        }

        public Stream OpenRead(string path)
        {
            return Open(path, FileMode.Open, FileAccess.Read);
        }

        public Stream OpenCreate(string path)
        {
            return Open(path, FileMode.Create, FileAccess.ReadWrite);
        }

        /// <summary>
        /// Only records the deletion; the committed file stays on disk until a save applies it, and
        /// the entry's FileId becomes NullFileId.
        /// </summary>
        public void Delete(string path)
        {
            path = NormalizePath(path);

            // No file I/O, no need to lock.
            lock (m_fileStatus)
            {
                SetPathState(path, FileState.Delete);
            }
        }

        /// <summary>
        /// Merges committed files with staged changes. Example: with committed Data\a.xml and
        /// Data\b.xml, a staged Modify for Data\c.xml and a Delete for Data\b.xml, a search of Data
        /// for *.xml returns Data\a.xml and Data\c.xml. The result is a HashSet, so its order is
        /// not defined.
        /// </summary>
        public IEnumerable<string> EnumerateFiles(string path, string searchPattern)
        {
            // Get potential matches from file system
            path = MyFileSystem.TerminatePath(NormalizePath(path));
            // The regex is tested from path.Length onward, so it sees only the name after the
            // folder; the trailing $ anchors it to the end of the key.
            var pattern = new Regex(MyFileSystem.SearchPatternToRegex(searchPattern) + "$");

            var fileNames = new HashSet<string>();

            fileNames.UnionWith(
                from x in MyFileSystem.GetFiles(Path.Combine(BasePath, path), searchPattern)
                select x.Substring(BasePath.Length));

            lock (m_fileStatus)
            {
                // Add matching new files + exclude removed files
                fileNames.UnionWith(
                    from x in m_fileStatus.Select(x => x.Key)
                    where x.StartsWith(path) && pattern.IsMatch(x, path.Length) && x.IndexOf(Path.DirectorySeparatorChar, path.Length) < 0
                    select x);
                // Disk names for staged deletions are dropped here too, because the disk listing
                // above still contains them.
                fileNames.RemoveWhere(x =>
                {
                    FileInfo info;
                    return m_fileStatus.TryGetValue(x, out info) && info.State == FileState.Delete;
                });
            }
            return fileNames;
        }

        public void WriteAsync(string path, byte[] data)
        {
            WriteAsync(path, (object)data);
        }

        public void WriteAsync(string path, IPersistentObject data)
        {
            WriteAsync(path, (object)data);
        }

        /// <summary>
        /// Returns at once; the data is serialized later by ProcessAsyncWrite, or earlier by
        /// FlushAsyncWrite if the temp file is opened or saved first. m_fileStatus stays locked
        /// around the queue update, so a concurrent GetSnapshot sees either both the entry and its
        /// queued data or neither.
        /// </summary>
        private void WriteAsync(string path, object data)
        {
            path = NormalizePath(path);
            lock (m_fileStatus)
            {
                // Two writes to a.xml before the worker runs get the same id, say 7: the
                // dictionary ends with the second object and the queue holds 7 twice, so the
                // worker writes the second object and skips the repeat.
                var fileId = SetPathState(path, FileState.Modify);
                lock (m_pendingSerialization)
                {
                    m_pendingSerializationData[fileId] = data;
                    m_pendingSerialization.Enqueue(fileId);
                }
                // Called on every write; each run drains the queue until it is empty.
                m_persistWork.Start(WorkerGroup.Background);
            }
        }

        /// <summary>
        /// Makes sure the temp file for fileId holds its latest queued data before the caller
        /// touches it. There are three cases: pending data is taken and written on the calling
        /// thread; the worker is writing it, which is waited out; or nothing is queued, so
        /// m_currentFile differs and the loop exits at once.
        /// </summary>
        private void FlushAsyncWrite(ulong fileId)
        {
            if (fileId == NullFileId)
                return;

            object data;
            bool isInProgress = false;
            lock (m_pendingSerialization)
            {
                if (m_pendingSerializationData.TryGetValue(fileId, out data))
                {
                    // Not yet handled, remove the pending write
                    m_pendingSerializationData.Remove(fileId);
                }
                else
                {
                    // In progress or not started?
                    isInProgress = true;
                }
            }

            if (isInProgress)
            {
                // Await the write
                while (m_currentFile == fileId)
                {
                    // Acquiring the lock blocks while the worker's write holds it; the loop
                    // rechecks because this thread may get the lock before the worker does.
                    lock (m_asyncWriteLock) // empty lock to wait for current write to complete
                    {
                    }
                }
            }
            else
            {
                // Not started, write the object
                WriteObject(fileId, data);
            }
        }

        /// <summary>
        /// m_currentFile is set in the same locked region that removes the data, so FlushAsyncWrite
        /// sees either the data still pending or the id marked in progress.
        /// </summary>
        private void ProcessAsyncWrite()
        {
            // This is attempted to be run only once, but there is no hard guarantee.
            // Correctness when run in parallel for the same file is guaranteed by m_asyncWriteLock
            // at the cost being somewhat more convoluted compared to single threaded version.
            while (true)
            {
                object data;
                lock (m_pendingSerialization)
                {
                    // On an empty queue TryDequeue writes the default value, leaving m_currentFile
                    // at NullFileId as the run ends.
                    if (!m_pendingSerialization.TryDequeue(out m_currentFile))
                        return;
                    // No data means the id was a repeat or FlushAsyncWrite already wrote it.
                    if (m_pendingSerializationData.TryGetValue(m_currentFile, out data))
                    {
                        m_pendingSerializationData.Remove(m_currentFile);
                    }
                    else continue;
                }

                try
                {
                    lock (m_asyncWriteLock)
                    {
                        WriteObject(m_currentFile, data);
                        m_currentFile = NullFileId;
                    }
                }
                catch (Exception e)
                {
                    // A failed write is logged and the loop continues with the next id.
                    m_log.Error($"While serializing temporary file {m_currentFile:X16}: {e}");
                    continue;
                }
            }
        }

        /// <summary>
        /// FileMode.Create truncates earlier contents of the temp file. Objects serialize
        /// themselves with this persistence passed in, and a null object matches neither type
        /// pattern and throws.
        /// </summary>
        private void WriteObject(ulong fileId, object data)
        {
            using (var file = new FileStream(
                GetFilePath(fileId),
                FileMode.Create, FileAccess.Write,
                FileShare.None, 4096))
            {
                switch (data)
                {
                    case byte[] bytes:
                        file.Write(bytes, 0, bytes.Length);
                        break;
                    case IPersistentObject obj:
                        obj.Serialize(file, this);
                        break;
                    default:
                        throw new InvalidOperationException("Attempt to write an invalid object.");
                }
            }
        }

        /// <summary>
        /// When the last stream of a temp file closes, its entry is dropped and, if ReleaseTempFile
        /// marked it, the file is deleted through the stream's own path.
        /// </summary>
        private void UntrackStream(TrackingStream stream)
        {
            lock (m_fileStreams)
            {
                if (!m_fileStreams.TryGetValue(stream.FileId, out var io))
                    return;
                io.Streams.Remove(stream);

                if (io.Streams.Count == 0)
                {
                    m_fileStreams.Remove(stream.FileId);
                    if (io.DeleteOnClose)
                        File.Delete(stream.Path);
                }
            }
        }

        /// <summary>
        /// A struct stored by value in m_fileStreams: changes to Streams are shared through the
        /// HashSet reference, but DeleteOnClose set on a copy takes effect only when written back
        /// into the dictionary.
        /// </summary>
        private struct OpenFile
        {
            public HashSet<TrackingStream> Streams;
            public bool DeleteOnClose;

            /// <summary>
            /// Returns false when any stream still writes; otherwise sets the flag on this instance
            /// and returns true.
            /// </summary>
            public bool TrySetDeleteOnClose()
            {
                foreach (var stream in Streams)
                    if (stream.CanWrite)
                        return false;
                DeleteOnClose = true;
                return true;
            }

            public bool HasAnyWriter()
            {
                return Streams.Any(x => x.CanWrite);
            }
        }

        /// <summary>
        /// Delegates every operation to the wrapped FileStream; its only extra work is registering
        /// by id in m_fileStreams and unregistering on dispose, optionally with a stack trace of
        /// where it was opened.
        /// </summary>
        private class TrackingStream : Stream
        {
            public readonly FileStream InnerStream;
            public ulong FileId { get; }
            private readonly MySessionPersistence m_database;
            public string Path => InnerStream.Name;

            public StackTrace Stack;

            public TrackingStream(ulong fileId, FileStream stream, MySessionPersistence database)
            {
                FileId = fileId;
                InnerStream = stream;
                m_database = database;
                if (CheckWriteStreams)
                    Stack = new StackTrace();
            }

            public override void Flush() => InnerStream.Flush();
            public override long Seek(long offset, SeekOrigin origin) => InnerStream.Seek(offset, origin);
            public override void SetLength(long value) => InnerStream.SetLength(value);
            public override int Read(byte[] buffer, int offset, int count) => InnerStream.Read(buffer, offset, count);
            public override void Write(byte[] buffer, int offset, int count) => InnerStream.Write(buffer, offset, count);
            public override bool CanRead => InnerStream.CanRead;
            public override bool CanSeek => InnerStream.CanSeek;
            public override bool CanWrite => InnerStream.CanWrite;
            public override long Length => InnerStream.Length;
            public override long Position { get => InnerStream.Position; set => InnerStream.Position = value; }

            /// <summary>
            /// Untracking comes after the inner stream is closed, so when it deletes the temp file
            /// this stream no longer holds a handle to it.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                InnerStream.Dispose();
                m_database.UntrackStream(this);
            }
        }

        /// <summary>
        /// TryGetValue yields a copy, but a new HashSet is created before that copy is stored, so
        /// both refer to the same set and the Add below reaches the stored entry.
        /// </summary>
        private TrackingStream TrackStream(TrackingStream stream)
        {
            lock (m_fileStreams)
            {
                if (!m_fileStreams.TryGetValue(stream.FileId, out var io))
                {
                    io.Streams = new HashSet<TrackingStream>();
                    m_fileStreams.Add(stream.FileId, io);
                }
                io.Streams.Add(stream);
            }
            return stream;
        }

        /// <summary>
        /// Opens a temporary file for moving; a successful save releases and deletes it afterwards.
        /// Open readers do not block this; any open writer makes it throw instead.
        /// </summary>
        private Stream OpenRead(ulong fileId)
        {
            lock (m_fileStreams)
            {
                // A writer opened through Open holds FileShare.None; checking first lets
                // ReportStreams log the path and, with CheckWriteStreams, where each stream was
                // opened.
                if (m_fileStreams.TryGetValue(fileId, out var io) && !io.TrySetDeleteOnClose())
                {
                    ReportStreams(fileId, io);
                    throw new IOException("File is locked by an active writer.");
                }
                return TrackStream(new TrackingStream(fileId, File.Open(GetFilePath(fileId), FileMode.Open, FileAccess.Read, FileShare.Read), this));
            }
        }

        /// <summary>
        /// The relative path is found by searching m_fileStatus for the id, and it is null when no
        /// entry matches. Stack traces exist only for streams opened while CheckWriteStreams was
        /// true, and those of readers are logged as well as those of writers.
        /// </summary>
        private void ReportStreams(ulong fileId, OpenFile of)
        {
            var fileName = m_fileStatus.FirstOrDefault(x => x.Value.FileId == fileId).Key;
            m_log.Error($"Cannot move file '{fileId}' ({fileName}) because it has one or more active writers locking it.");
            if (CheckWriteStreams)
            {
                foreach (var stream in of.Streams)
                {
                    if(stream.Stack != null)
                        m_log.Error($"Writer created at {stream.Stack}");
                }
            }
        }

        /// <summary>
        /// There are three outcomes: a staged Modify gives the temp file and its id, a staged
        /// Delete gives null with NullFileId, and an unstaged path gives the committed file with
        /// NullFileId so it is not tracked.
        /// </summary>
        private string GetPathRead(string path, out ulong fileId)
        {
            fileId = NullFileId;
            lock (m_fileStatus)
            {
                if (m_fileStatus.TryGetValue(path, out var info))
                {
                    if (info.State == FileState.Delete)
                        return null;
                    fileId = info.FileId;
                    return GetFilePath(info.FileId);
                }
            }
            return Path.Combine(m_path, path);
        }

        /// <summary>
        /// Every write open marks the path Modify at the current version, so even opening and
        /// closing without writing makes the path part of the next save.
        /// </summary>
        private string GetPathWrite(string path, out ulong fileId)
        {
            lock (m_fileStatus)
            {
                fileId = SetPathState(path, FileState.Modify);
                return GetFilePath(fileId);
            }
        }

        /// <summary>
        /// A temp file is reused only when the entry was stamped with the current version and is
        /// not a deletion; otherwise a new id is allocated. Example: a.xml staged as id 5 at
        /// version 3 keeps id 5 while m_latestVersion is 3. Once GetSnapshot raises it to 4, the
        /// snapshot holds id 5 and the next write gets id 6, so the file being copied is not
        /// overwritten.
        /// </summary>
        private ulong SetPathState(string path, FileState state)
        {
            // This function accesses m_fileStatus directly, caller MUST ensure appropriate locking!
            if (state != FileState.Delete)
            {
                if (m_fileStatus.TryGetValue(path, out var info))
                {
                    if (info.Version != m_latestVersion || info.State == FileState.Delete)
                        info.FileId = AllocateFile();
                }
                else info.FileId = AllocateFile();
            }
            else info.FileId = NullFileId;
            // Every call restamps the version, so the entry counts as changed after any snapshot
            // already taken.
            info.State = state;
            info.Version = m_latestVersion;
            m_fileStatus[path] = info;
            return info.FileId;
        }

        /// <summary>
        /// Ids are written as 16 uppercase hex digits, so id 26 becomes 000000000000001A inside the
        /// temp folder.
        /// </summary>
        private string GetFilePath(ulong fileId)
        {
            return Path.Combine(m_temporaryPath, $"{fileId:X16}");
        }

        /// <summary>
        /// Interlocked.Increment keeps ids unique across threads; the loop skips NullFileId should
        /// the counter wrap to zero.
        /// </summary>
        private ulong AllocateFile()
        {
            ulong allocated;
            do
            {
                allocated = (ulong)Interlocked.Increment(ref m_fileIdCounter);
            }
            while (allocated == NullFileId);
            return allocated;
        }

        /// <summary>
        /// Makes both separator forms map to the same m_fileStatus key; case is left as is, so keys
        /// differing only in case stay distinct.
        /// </summary>
        private static string NormalizePath(string path)
        {
            return path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The snapshot is taken on the calling thread, so component Save calls and the version
        /// bump happen before this returns; only the disk work runs in the background. Exceptions
        /// inside the work are logged and raised through SaveException, and the completion step
        /// still runs and switches the base path.
        /// </summary>
        public WorkHandle SaveAsAsync(string path, string name)
        {
            if (!m_currentWork.IsComplete)
                throw new InvalidOperationException("Another save operation is already in progress.");
            var snapshot = GetSnapshot(name);
            m_currentWork = Workers.Do(() =>
            {
                try
                {
                    snapshot.BeforeSaving(path);
                    SaveAs(snapshot, path);
                }
                catch (Exception e)
                {
                    LogSaveException(e);
                }
            })
            .OnComplete(() =>
            {
                SaveAsFinished(path, snapshot);
            });
            return m_currentWork;
        }

        /// <summary>
        /// Same flow as SaveAsAsync but applied in place; SaveComplete reports snapshot.Success, so
        /// a failure surfaces there rather than as an exception.
        /// </summary>
        public WorkHandle SaveAsync()
        {
            if (!m_currentWork.IsComplete)
                throw new InvalidOperationException("Another save operation is already in progress.");
            var snapshot = GetSnapshot(null);
            m_currentWork = Workers.Do(() =>
            {
                try
                {
                    snapshot.BeforeSaving(null);
                    Apply(snapshot);
                }
                catch (Exception e)
                {
                    LogSaveException(e);
                }
            })
            .OnComplete(() =>
            {
                RaiseSaveComplete(snapshot);
            });
            return m_currentWork;
        }

        /// <summary>
        /// Synchronous form; it does not set m_currentWork and only guards against an asynchronous
        /// save already running.
        /// </summary>
        public bool SaveAs(string path, string name)
        {
            if (!m_currentWork.IsComplete)
                throw new InvalidOperationException("Another save operation is already in progress.");
            var snapshot = GetSnapshot(name);
            try
            {
                snapshot.BeforeSaving(path);
                SaveAs(snapshot, path);
            }
            catch (Exception e)
            {
                LogSaveException(e);
            }
            SaveAsFinished(path, snapshot);
            return snapshot.Success;
        }

        /// <summary>
        /// Exceptions are logged, not rethrown, and the result is read after the completion
        /// callbacks have run.
        /// </summary>
        public bool Save()
        {
            if (!m_currentWork.IsComplete)
                throw new InvalidOperationException("Another save operation is already in progress.");
            var snapshot = GetSnapshot(null);
            try
            {
                snapshot.BeforeSaving(null);
                Apply(snapshot);
            }
            catch (Exception e)
            {
                LogSaveException(e);
            }
            RaiseSaveComplete(snapshot);
            return snapshot.Success;
        }

        /// <summary>
        /// Later reads of unstaged paths, and the next save, use the new folder.
        /// </summary>
        private void SaveAsFinished(string path, MySessionDelta snapshot)
        {
            m_path = MyFileSystem.TerminatePath(path);
            RaiseSaveComplete(snapshot);
        }

        /// <summary>
        /// The session is notified before the SaveComplete event.
        /// </summary>
        private void RaiseSaveComplete(MySessionDelta snapshot)
        {
            m_session.OnSaveComplete(snapshot);
            SaveComplete?.Invoke(snapshot.Success);
        }

        /// <summary>
        /// The event is raised before logging; a SnapshotException is logged as one block with a
        /// line per failed path, and anything else as a single error.
        /// </summary>
        private void LogSaveException(Exception ex)
        {
            SaveException?.Invoke(ex);
            if (ex is SnapshotException snapshot)
            {
                using (m_log.OpenBlock("Persisting the current session has failed:"))
                {
                    foreach (var failure in snapshot.Failures)
                        m_log.Error($"Processing file {failure.Path}: {failure.Exception}");
                }
            }
            else m_log.Error($"Persisting the current session has failed: {ex:F}");
        }

        /// <summary>
        /// Component Save calls run before the lock, so files they write through WriteAsync are
        /// stamped with the current version and land in this delta.
        /// </summary>
        private MySessionDelta GetSnapshot(string name)
        {
            // Gather the data
            // While it's locked any writes will be performed on a new version, so we don't need to do heavy locking only care about the path states.
            // In case of state changes during document enumeration a file may or may not be included, but the delta will still have correct state.
            // Overall dispatches from other tasks are safe to access whenever, workers accessing GameSystems is different issue.
            var delta = m_session.GetSnapshot(name);

            // Perform optional type-specific persistance tasks
            foreach (var i in m_persistenceComponents)
                i.Save();

            lock (m_fileStatus)
            {
                foreach (var file in m_fileStatus)
                {
                    if (file.Value.State == FileState.Modify)
                        // If two files case a collision on FS due to storage file per file - we can just die as it would fail anyway
                        delta.ModifiedFiles.Add(file.Key, file.Value.FileId);
                    else
                        delta.Deleted.Add(file.Key);
                }

                // Raised while still locked, so no write can be stamped between reading the
                // entries and moving to the new version; entries stamped earlier belong to this
                // delta.
                ++m_latestVersion;
            }
            return delta;
        }

        /// <summary>
        /// Deletions and copies run as two parallel loops, and a failure on one path is collected
        /// while the rest continue. The snapshot commits as successful only if nothing failed, so
        /// on failure every entry stays staged for the next save, and the collected errors are then
        /// thrown for the caller to log.
        /// </summary>
        internal void Apply(MySessionDelta delta)
        {
            var exceptions = new MySessionDelta.ExceptionCollector(this);

            var deleteTask = Workers.ForEach(delta.Deleted, file =>
            {
                string path = Path.Combine(BasePath, file);
                try
                {
                    if (File.Exists(path))
                        File.Delete(path);
                }
                catch (Exception e)
                {
                    exceptions.Add(path, e);
                }
            });

            var moveTask = Workers.ForEach(delta.ModifiedFiles, pair =>
            {
                var path = Path.Combine(BasePath, pair.Key);
                var file = pair.Value;
                try
                {
                    // Creates missing parent folders for staged files in new subfolders.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    MoveTempFile(path, file);
                }
                catch (Exception e)
                {
                    exceptions.Add(path, e);
                }
            });

            deleteTask.ExecuteOrWait();
            moveTask.ExecuteOrWait();

            CommitSnapshot(delta, !exceptions.HasAny);
            delta.OnSaved(in exceptions);
            if (exceptions.HasAny)
                throw exceptions.GetException();
        }

        /// <summary>
        /// Saving with no path or to the current folder is just Apply. Otherwise the current folder
        /// is left unchanged: unmanaged files are copied over and staged files are written from
        /// their temp files, while staged deletions take effect by not copying those paths.
        /// </summary>
        internal void SaveAs(MySessionDelta delta, string newPath)
        {
            newPath = newPath == null ? null : Path.GetFullPath(newPath);
            if (newPath == null || MyFileSystem.TerminatePath(newPath) == BasePath)
            {
                Apply(delta);
                return;
            }

            var exceptions = new MySessionDelta.ExceptionCollector(this);

            // This needs to be done here because files can still be written.
            var filesToCopy = new List<MyTuple<string, string>>();
            // filesToCopy is filled before the workers start, and errors opening a folder are
            // thrown before any copying.
            CollectUnmanagedFiles(BasePath, null, newPath);
            if (exceptions.HasAny)
                throw exceptions.GetException();

            // overwrite: true lets a save into an existing folder replace its files.
            var copyTask = Workers.ForEach(filesToCopy, pair =>
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(pair.Item2));
                    File.Copy(pair.Item1, pair.Item2, overwrite: true);
                }
                catch (Exception e)
                {
                    exceptions.Add(pair.Item2, e);
                }
            });
            var moveTask = Workers.ForEach(delta.ModifiedFiles, pair =>
            {
                var path = Path.Combine(newPath, pair.Key);
                var file = pair.Value;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    MoveTempFile(path, file);
                }
                catch (Exception e)
                {
                    exceptions.Add(path, e);
                }
            });

            copyTask.ExecuteOrWait();
            moveTask.ExecuteOrWait();

            CommitSnapshot(delta, !exceptions.HasAny);
            delta.OnSaved(in exceptions, newPath);
            if (exceptions.HasAny)
                throw exceptions.GetException();

            // Walks the folder recursively with paths relative to the base; an entry in
            // IgnoredPaths or Deleted is skipped, which for a folder skips everything beneath it.
            // Files staged as modified are left to the move loop. Example: with a.xml, Data\b.xml
            // and Data\c.xml on disk and Data\c.xml staged, a.xml and Data\b.xml are copied and
            // Data\c.xml comes from its temp file.
            void CollectUnmanagedFiles(string from, string subDir, string to)
            {
                var fromDir = Path.Combine(from, subDir ?? "");
                DirectoryInfo fromDirInfo;
                try
                {
                    fromDirInfo = new DirectoryInfo(fromDir);
                }
                catch (Exception e)
                {
                    exceptions.Add(fromDir, e);
                    return;
                }

                foreach (var entry in fromDirInfo.EnumerateFileSystemInfos())
                {
                    var localItemPath = Path.Combine(subDir ?? "", entry.Name);
                    if (delta.IgnoredPaths.Contains(localItemPath) || delta.Deleted.Contains(localItemPath))
                        continue;
                    var itemName = Path.Combine(subDir ?? "", entry.Name);
                    if ((entry.Attributes & FileAttributes.Directory) != 0)
                        CollectUnmanagedFiles(from, itemName, to);
                    else if (!delta.ModifiedFiles.ContainsKey(itemName))
                        filesToCopy.Add(MyTuple.Create(entry.FullName, Path.Combine(to, itemName)));
                }
            }
        }

        /// <summary>
        /// Copies rather than moves: the temp file stays until CommitSnapshot releases it. The
        /// flush puts queued data into the temp file before it is read, OpenRead throws if a writer
        /// is still open on it, and FileMode.Create replaces any existing destination.
        /// </summary>
        private void MoveTempFile(string destPath, ulong fileId)
        {
            // Serialize temp file if it wasn't done yet
            FlushAsyncWrite(fileId);
            var from = OpenRead(fileId);
            using (var dst = File.Open(destPath, FileMode.Create, FileAccess.Write))
                from.CopyTo(dst);
            from.Dispose();
        }

        /// <summary>
        /// For each path in the delta: if it was not changed after the snapshot and the save
        /// succeeded, its temp file is released and the entry removed, so later reads go to the
        /// committed copy. Otherwise it is restamped so the next write reuses its temp file and the
        /// next snapshot includes it again. Example: a.xml at version 3, snapshot raises
        /// m_latestVersion to 4, no more writes and success give 3 &lt; 4, so a.xml is released.
        /// </summary>
        private void CommitSnapshot(MySessionDelta delta, bool successful)
        {
            lock (m_fileStatus)
            {
                foreach (var file in delta.Deleted.Concat(delta.ModifiedFiles.Keys))
                {
                    if (m_fileStatus[file].Version < m_latestVersion && successful)
                    {
                        ReleaseTempFile(m_fileStatus[file].FileId);
                        m_fileStatus.Remove(file);
                    }
                    else
                    {
                        var info = m_fileStatus[file];
                        info.Version = m_latestVersion;
                        m_fileStatus[file] = info;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a released temporary file, or marks it to be deleted when its last tracked
        /// stream closes.
        /// </summary>
        private void ReleaseTempFile(ulong fileId)
        {
            if (fileId == NullFileId)
                return;
            lock (m_fileStreams)
            {
                if (m_fileStreams.TryGetValue(fileId, out var io))
                {
                    // OpenFile is a struct, so the flag is written back into the dictionary;
                    // UntrackStream deletes the file when the last stream closes.
                    io.DeleteOnClose = true;
                    m_fileStreams[fileId] = io;
                }
                else
                    File.Delete(GetFilePath(fileId));
            }
        }

        #region SceneDatabase API

        /// <summary>
        /// Union of the folders declared by every registered component, without duplicates.
        /// </summary>
        public CollectionReader<string> DataFolders => m_dataFolders;

        /// <summary>
        /// index is the position the component will take in m_persistenceComponents, recorded in
        /// the tag and default maps before the component itself is added. A tag already claimed
        /// stays with the earlier component, and only the first component marked Default becomes
        /// the default. Each instance may be registered once, since the final Dictionary.Add throws
        /// ArgumentException on a repeat.
        /// </summary>
        public void AddPersistenceHandler(IMyPersistenceComponent persistence)
        {
            int index = m_persistenceComponents.Count;
            foreach (var t in persistence.PersistedTags)
            {
                if (m_perTagComponents.TryGetValue(t, out var existing))
                {
                    m_log.Error($"Session component {persistence.GetType()} wishes to persist entities tagged with {t}, but those entities are already persisted by {GetComponent(existing).GetType()}. The entities will continue to be handled by the later.");
                    continue;
                }
                m_perTagComponents.Add(t, index);
            }
            if (persistence.Default)
            {
                if (m_defaultIndex != -1)
                {
                    m_log.Error($"Session component {persistence.GetType()} wishes to be the default entity persistence component, but {GetComponent(m_defaultIndex).GetType()} was already assigned as such. The default will remain the same.");
                }
                else
                {
                    m_defaultIndex = index;
                }
            }
            m_dataFolders.UnionWith(persistence.DataFolders);
            m_persistenceComponents.Add(persistence);
            m_persistenceComponentIndex.Add(persistence, index);
        }

        private IMyPersistenceComponent GetComponent(int componentIndex)
        {
            return m_persistenceComponents[componentIndex];
        }

        /// <summary>
        /// The component is chosen by the first of the entity's tags, in Tags order, that a
        /// component claimed, or else by the default. The method returns false and persists nothing
        /// when no components exist, when the entity is already registered, or when no component
        /// accepts it; the warning for the last case is logged only for entities with Save set.
        /// </summary>
        bool IMyScenePersistence.AddEntity(MyEntity entity)
        {
            if (m_persistenceComponents.Count == 0) // Fast path
                return false;
            if (m_entityPersistence.TryGetValue((EntityId)entity.EntityId, out var _))
            {
                m_log.Error($"Entity already added to scene persistence.");
                return false;
            }
            int index = -1;
            foreach (var tag in entity.Tags)
            {
                if (m_perTagComponents.TryGetValue(tag, out var t))
                {
                    index = t;
                    break;
                }
            }
            if (index == -1)
                index = m_defaultIndex;
            if (index != -1)
            {
                GetComponent(index).AddEntity(entity);
                m_entityPersistence[(EntityId)entity.EntityId] = index;
                return true;
            }
            
            if (entity.Save)
                m_log.Warning($"Entity {entity} will not be persisted as no component will accept it. If that is intentional please consider setting Save = false or providing a default persistence component to silence this message.");
            return false;
        }

        /// <summary>
        /// Entities that were never added are ignored.
        /// </summary>
        void IMyScenePersistence.RemoveEntity(MyEntity entity)
        {
            EntityId entityId = (EntityId)entity.EntityId;
            if (m_entityPersistence.TryGetValue(entityId, out int index))
            {
                GetComponent(index).RemoveEntity(entity);
                m_entityPersistence.Remove(entityId);
            }
        }

        /// <summary>
        /// Null means the entity is not registered with any component.
        /// </summary>
        IMyPersistenceComponent IMyScenePersistence.GetEntityPersistence(MyEntity entity)
        {
            EntityId entityId = (EntityId)entity.EntityId;

            if (m_entityPersistence.TryGetValue(entityId, out int index))
            {
                return GetComponent(index);
            }
            return null;
        }

        /// <summary>
        /// Passing null removes the group from its component, and moving a group calls RemoveGroup
        /// on the old component before AddGroup on the new one. Example: a group on component 0 set
        /// to component 1 is removed from 0, added to 1 and mapped to 1. Setting it to null then
        /// removes it from 1 and unmaps it, and setting the current component again returns true
        /// with no calls.
        /// </summary>
        bool IMyScenePersistence.SetForGroup(MyGroup group, IMyPersistenceComponent persistence)
        {
            int index;
            if (persistence == null)
                index = -1;
            else if (!m_persistenceComponentIndex.TryGetValue(persistence, out index))
            {
                // An unregistered component is rejected with false before anything changes.
                m_log.Error($"Requested persistent component '{persistence}' is not indexed!");
                return false;
            }

            if (m_groupPersistence.TryGetValue(group.Id, out int prevIndex))
            {
                if (prevIndex == index)
                    return true;
                GetComponent(prevIndex).RemoveGroup(group);
            }

            if (index != -1)
            {
                GetComponent(index).AddGroup(group);
                m_groupPersistence[group.Id] = index;
            }
            else m_groupPersistence.Remove(group.Id);
            return true;
        }

        /// <summary>
        /// Groups without a component are ignored.
        /// </summary>
        void IMyScenePersistence.RemoveGroup(MyGroup group)
        {
            var groupId = group.Id;

            if (m_groupPersistence.TryGetValue(groupId, out int index))
            {
                GetComponent(index).RemoveGroup(group);
                m_groupPersistence.Remove(groupId);
            }
        }

        IMyPersistenceComponent IMyScenePersistence.GetGroupPersistence(MyGroup group)
        {
            var groupId = group.Id;
            if (m_groupPersistence.TryGetValue(groupId, out int index))
            {
                return GetComponent(index);
            }
            return null;
        }

        #endregion
    }

}
