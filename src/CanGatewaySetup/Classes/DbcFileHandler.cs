/*
 * Reads and writes DBC signal databases through the static CanDataBase API. Load wraps the
 * event-based CanDataBase.Load in an awaitable task: a one-shot LoadComplete handler copies the
 * signals and file info into Signals and Details, and the worker thread waits until that handler
 * has run. The Save overloads pass signals to SaveDbc, either to a file path or into a memory
 * stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.DataSource;
using Melmevo.FileRoutines;

namespace CanGatewaySetup.Classes
{
    public sealed class DbcFileHandler
    {
        public List<CanFullSignal> Signals { get; private set; }

        public FileInfo Details { get; private set; }

        public async Task Load(string filename)
        {
            bool loaded = false;

            await Task.Factory.StartNew(() =>
            {
                // Declared as null first so the lambda can refer to itself and unsubscribe.
                EventHandler<CanDataBase.LoadCompleteEventArgs> onLoadComplete = null;

                onLoadComplete = (sender, e) =>
                {
                    Signals = e.CanSignals;
                    Details = e.TheFile;
                    loaded = true;
                    CanDataBase.LoadComplete -= onLoadComplete;
                };

                // Subscribing before Load starts ensures that a completion raised during Load is
                // not missed.
                CanDataBase.LoadComplete += onLoadComplete;

                CanDataBase.Load(filename);

                while (!loaded) Thread.Sleep(25);

                return true;
            });
        }

        public void Save(string filename, Collection<CanFullSignal> signals) => 
            CanDataBase.SaveDbc(signals, filename, true);

        public string Save(MemoryStream memoryStream, Collection<CanFullSignal> signals) => 
            CanDataBase.SaveDbc(signals, memoryStream, true);
    }
}
