/*
 * Reads a D3 codec's directory through the command channel of the driver's default connection
 * protocol. A full fetch hands the callback and channel to a DirectoryProxy and starts it with
 * "Fetch". A search runs AddressBookSearch directly and passes the entries to the callback. Fetch
 * and Search each hold a lock on the instance, so they do not overlap on one interface.
 * Incremental fetch and contact edits throw NotImplementedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using NLog;
using Newtonsoft.Json.Linq;

using Sellano.Common;
using Sellano.Codec;

namespace Sellano.Codec.D3
{
    class D3CodecDirectoryInterface : ICodecDirectoryInterface
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ICodecDriver Parent
        {
            get;
            set;
        }

        private Hashtable contactIdTable;

        public void Fetch(GenericCallback<List<DirectoryEntry>> onResult)
        {
            lock (this)
            {
                logger.Trace("{0} started.", LogHelper.LogMethod());
                XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
                DirectoryProxy proxy = new DirectoryProxy(onResult, ((ID3CodecDriver)Parent).commandChannel[protocol], null);
                proxy.Execute("Fetch");
            }
        }

        /// <summary>
        /// Runs the named command and hands the raw result, cast to an object array, to the given
        /// proxy for conversion into entries.
        /// </summary>
        internal void ExecuteFetch(String command, DirectoryProxy proxy)
        {
            logger.Trace("{0} started. Parameters: command: ({1}), proxy: (empty - {2})", LogHelper.LogMethod(), command, proxy == null);
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();

            Object xobj = ((D3CodecDriver)Parent).commandChannel[protocol].ExecCommand(command);
            proxy.ProcessDirectoryEntries((Object[])xobj);
        }

        public void IncrementalFetch(GenericCallback<List<DirectoryEntry>> onResult)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }

        public void AddContact(DirectoryEntry contact)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }

        public void DeleteContact(String contactId)
        {
            logger.Trace("{0} started. Not implemented", LogHelper.LogMethod());
            throw new NotImplementedException();
        }

        public void Search(GenericCallback<List<DirectoryEntry>> onResult, String searchString)
        {
            lock (this)
            {
                logger.Trace("{0} started. Parameters: onResult: (empty - {1}), searchString: ({2})", LogHelper.LogMethod(), onResult == null, searchString == null);
                // The contact id table is replaced with an empty one on every search.
                contactIdTable = new Hashtable();
                List<DirectoryEntry> list = DoSearch(searchString);
                // The callback runs inside the lock and receives null when the search command
                // returns null.
                onResult(list);
            }
        }

        public List<DirectoryEntry> DoSearch(String searchString)
        {
            logger.Trace("{0} started. Parameters: searchString: ({1})", LogHelper.LogMethod(), searchString);
            D3CodecDriver d3codec = (D3CodecDriver)Parent;
            // Always asks for results from offset 0, sent as the string "0"; every returned
            // element is cast to DirectoryEntry.
            int offset = 0;
            XstCommandChannelProtocol protocol = ((D3CodecDriver)Parent).DriverDefinition.GetDefaultConnectionProtocol();
            
            Object xobj = d3codec.commandChannel[protocol].ExecCommand("AddressBookSearch", new Object[] { searchString, offset.ToString() });
            
            if (xobj == null) { return null; }

            List<DirectoryEntry> entries = new List<DirectoryEntry>();
            Object[] ret = (Object[])xobj;
            for (int i = 0; i < ret.Length; i++)
            {
                entries.Add((DirectoryEntry)ret[i]);
            }
            return entries;
        }
    }
}
