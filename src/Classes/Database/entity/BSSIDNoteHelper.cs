/*
 * Keeps notes per access point, keyed by upper-cased BSSID, in a dictionary that BuildCache fills
 * from the database about one second after Instance is first read. GetNote reads only the
 * dictionary. GetNoteModel uses it as a gate before querying the database. Save and Delete write
 * through the model and then update the dictionary. The dictionary starts empty, so a note is
 * found only once BuildCache has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WiFiScanner.Classes.Database.entity
{
    public class BSSIDNoteHelper
    {
        public static BSSIDNoteHelper _instance = null;
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(BSSIDNoteHelper));

        // retrieve all notes only once at startup, store them in a dict of bssid:note
        private Dictionary<string, string> BSSIDNotesCache = new Dictionary<string, string>();

        public static BSSIDNoteHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BSSIDNoteHelper();
                }

                return _instance;
            }
        }

        private BSSIDNoteHelper()
        {
            // The constructor returns at once. BuildCache runs later on a continuation, not on the
            // calling thread.
            Task.Delay(1000).ContinueWith(t =>
            {
                // cache all note objects
                BuildCache();
                
            });
        }

        private void BuildCache()
        {
            if (BSSIDNotesCache == null)
            {
                BSSIDNotesCache = new Dictionary<string, string>();
            }

            using (var ctx = new DBContext())
            {
                ctx.BSSIDNoteModel.ToList().ForEach(item =>
                {
                    // Assigning through the indexer means a repeated BSSID keeps the last note
                    // instead of throwing, as Add would.
                    BSSIDNotesCache[item.BSSID] = item.Note;
                });
            }
        }

        public string GetNote(string bssid)
        {
            string retVal = "";

            // The key is upper-cased to match the keys Save stores. An unknown BSSID returns an
            // empty string.
            if (BSSIDNotesCache.ContainsKey(bssid.ToUpper()))
            {
                retVal = BSSIDNotesCache[bssid.ToUpper()];
            }

            return retVal;
        }

        public BSSIDNoteModel GetNoteModel(string bssid)
        {
            BSSIDNoteModel retVal = null;

            // only fetch record from db when it exists in the cache
            if (BSSIDNotesCache.ContainsKey(bssid.ToUpper()))
            {
                using (var ctx = new DBContext())
                {
                    // The query upper-cases the BSSID again, because records are stored with
                    // upper-case BSSIDs.
                    retVal = ctx.BSSIDNoteModel.Where(item => item.BSSID.Equals(bssid.ToUpper())).FirstOrDefault();
                }
            }

            return retVal;
        }

        public List<BSSIDNoteModel> AllNotes()
        {
            using (var ctx = new DBContext())
            {
                return ctx.BSSIDNoteModel.ToList();
            }
        }

        public void Save(BSSIDNoteModel model, bool isInsert)
        {
            // The BSSID is normalised before saving, so "aa:bb" is stored and cached as "AA:BB".
            model.BSSID = model.BSSID.ToUpper();
            model.save(isInsert);
            // The cache is updated only after model.save returns. If the save throws, the cache is
            // left unchanged.
            BSSIDNotesCache[model.BSSID] = model.Note;
        }

        public void Delete(BSSIDNoteModel toDelete)
        {
            // remove from the database
            toDelete.Delete();
            // remove from the cache
            BSSIDNotesCache.Remove(toDelete.BSSID);
        }
    }
}
