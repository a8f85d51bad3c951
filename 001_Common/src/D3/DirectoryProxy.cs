/*
 * Gathers a directory listing from a D3 command channel and hands the flattened entries to one
 * callback. Execute runs a listing command, and each folder in the reply is fetched recursively
 * with FetchFolder, using the folder id as parameter. Entries are de-duplicated by name, and a
 * pending counter makes the callback fire once, after the top-level listing and all nested folders
 * are done.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    class DirectoryProxy
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly GenericCallback<List<DirectoryEntry>> _callback;
        private readonly ID3CommandChannel _commandChannel;
        private string _params;
        /// <summary>
        /// Names already collected; a later entry with the same name, from any folder, is skipped.
        /// </summary>
        private readonly Dictionary<string, DirectoryEntry> _index = new Dictionary<string, DirectoryEntry>();
        private readonly List<DirectoryEntry> _entries;

        /// <summary>
        /// Starts at 0; each folder found adds one and every processed reply subtracts one, so it
        /// drops below zero only when the outermost reply finishes.
        /// </summary>
        private int _pendingCount;

        public DirectoryProxy(GenericCallback<List<DirectoryEntry>> callback, ID3CommandChannel commandChannel, string parameters = null)
        {
            logger.Trace("Director proxy starting...");
            _callback = callback;
            _commandChannel = commandChannel;
            _params = parameters;
            _entries = new List<DirectoryEntry>();
        }

        public void Execute(string command)
        {
            string msg = LogHelper.LogMethod() + " started. Parameters: command: (" + command + ")";
            logger.Trace(msg);

            object result = null;
            if (_params != null)
            {
                // _params is overwritten by each folder fetch, so after recursion it holds the
                // last folder id, not the constructor's parameter.
                result = _commandChannel.ExecCommand(command, _params);
            }
            else
            {
                result = _commandChannel.ExecCommand(command);
            }
                
            ProcessDirectoryEntries((object[]) result);
        }

        public void ProcessDirectoryEntries(object[] objArray)
        {
            string msg = LogHelper.LogMethod() + " started. Parameters: objArray: (empty - " + (objArray == null) + ")";
            logger.Trace(msg);

            // A missing reply still counts as finished; at top level the counter goes from 0 to -1
            // and the callback gets the entries gathered so far, possibly none.
            if (objArray == null)
            {
                _pendingCount--;
                if (_pendingCount < 0)
                {
                    _callback(_entries);
                }
                return;
                
            }

            try
            {
                var countProcessed = 0;
                var retList = new List<DirectoryEntry>();

                foreach (var value in objArray)
                {
                    if (value is FolderEntry)
                    {
                        var folder = (FolderEntry)value;
                        _pendingCount++;
                        _params = folder.FolderId;
                        Execute("FetchFolder");
                    }

                    else if (value is DirectoryEntry)
                    {
                        var entry = (DirectoryEntry)value;
                        // An entry without a name is keyed and shown by its number.
                        if (String.IsNullOrEmpty(entry.Name))
                            entry.Name = entry.Number;
                        if (!_index.ContainsKey(entry.Name))
                        {
                            countProcessed++;
                            retList.Add(entry);
                            _index[entry.Name] = entry;
                        }
                    }
                }
                // Entries from subfolders are already in _entries before this reply's new entries
                // are appended, since folders are fetched synchronously inside the loop.
                _entries.AddRange(retList);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "error processing corp directory entry.");
            }
            finally
            {
                // this listing is done once its folders are: the last one to finish calls back
                _pendingCount--;
                // With one folder, the counter goes from 0 to 1 when the folder is found, the
                // nested reply takes it back to 0, and the outer finally reaches -1 and calls back
                // once.
                if (_pendingCount < 0)
                {
                    _callback(_entries);
                }
            }
        }
    }

}
