/*
 * Looks up Wi-Fi MCS rate rows in the main database's mcs_index_mapping table: getDataRates lists
 * all rows for an 802.11 mode (n, ac, ax, be) and channel width, and GetMCSIndexFor turns a
 * measured link rate and stream count into an MCS index. Results are held in static dictionaries
 * for the life of the process and never cleared, so rows changed later in the session are not
 * seen.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;


namespace WiFiScanner.Classes.Database.entity
{
    public class MCSIndexHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(MCSIndexHelper));

        /// <summary>
        /// Keyed by mode, per-stream rate and a constant 1; holds only successful matches, so a
        /// rate with no row goes to the database on every call.
        /// </summary>
        private static Dictionary<string, MCSIndexModel> MCSIndexCache = new Dictionary<string, MCSIndexModel>();

        /// <summary>
        /// Keyed by mode and width, e.g. "ax_80"; empty lists are stored too, so a combination with
        /// no rows is queried only once.
        /// </summary>
        private static Dictionary<string, List<MCSIndexModel>> MCSAllDataRatesCache = new Dictionary<string, List<MCSIndexModel>>();


        // Get data rates for mode and width
        public static List<MCSIndexModel> getDataRates(String mode, int width)
        {
            // return if cache has data
            String cacheKey = mode + "_" + width;
            if (MCSAllDataRatesCache.ContainsKey(cacheKey))
            {
                return MCSAllDataRatesCache[cacheKey];
            }



            List<MCSIndexModel> mcsIndexList = new List<MCSIndexModel>();
            using (DBContext _dbContext = new DBContext())
            {
                // Modes other than be, ax and ac, including null or empty, fall through to the
                // 802.11n rows, where rows with HTIndex -1 are excluded.
                if (!string.IsNullOrEmpty(mode) && mode.Equals("be"))
                {
                    mcsIndexList = (from item in _dbContext.MCSIndexModel
                                    where
                                        item.Width == width &&
                                        item.BSSMode.Equals("be")
                                    select item).ToList<MCSIndexModel>();
                }
                else if (!string.IsNullOrEmpty(mode) && mode.Equals("ax"))
                {
                    mcsIndexList = (from item in _dbContext.MCSIndexModel
                                    where
                                        item.Width == width &&
                                        item.BSSMode.Equals("ax")
                                    select item).ToList<MCSIndexModel>();
                }
                else if (!string.IsNullOrEmpty(mode) && mode.Equals("ac"))
                {
                    mcsIndexList = (from item in _dbContext.MCSIndexModel
                                    where
                                        item.Width == width &&
                                        item.BSSMode.Equals("ac")
                                    select item).ToList<MCSIndexModel>();
                }
                else
                {
                    mcsIndexList = (from item in _dbContext.MCSIndexModel
                                    where
                                        item.Width == width &&
                                        item.BSSMode.Equals("n") && item.HTIndex != -1
                                    select item).ToList<MCSIndexModel>();
                }
            }

            // save in cache
            if (mcsIndexList != null)
            {
                MCSAllDataRatesCache[cacheKey] = mcsIndexList;
            }


            return mcsIndexList;
        }

        /// <summary>
        /// Returns -1 when no row lies within one unit of the per-stream rate, or when any step
        /// throws; a zero stream count, for instance, throws on division and is logged.
        /// </summary>
        public static int GetMCSIndexFor(double rate, int streams, bool shortGI, string mode)
        {
            int hti = -1;
            try
            {
                // The cast applies to rate before dividing, so this is integer division of the
                // truncated rate: 866.7 with 2 streams gives 866 / 2 = 433.
                int newRate = (int)rate / streams;

                String cacheKey = mode + "_" + newRate + "_" + 1;

                MCSIndexModel matchedMCSIndex = null;
                if (MCSIndexCache.ContainsKey(cacheKey))
                {
                    matchedMCSIndex = MCSIndexCache[cacheKey];
                }
                else
                {

                    using (DBContext _dbContext = new DBContext())
                    {
                        // Matches single-stream rows whose Rate is within ±1 of the per-stream
                        // rate; FirstOrDefault takes whichever qualifying row the query yields
                        // first, as no ordering is given.
                        if (!string.IsNullOrEmpty(mode) && mode.Equals("be"))
                        {
                            matchedMCSIndex = (from item in _dbContext.MCSIndexModel
                                               where item.Rate >= newRate - 1
                                               &&
                                               item.Rate <= newRate + 1
                                               && item.Streams == 1
                                               && item.BSSMode.Equals("be")
                                               select item).FirstOrDefault();
                        }
                        else if (!string.IsNullOrEmpty(mode) && mode.Equals("ax"))
                        {
                            matchedMCSIndex = (from item in _dbContext.MCSIndexModel
                                               where item.Rate >= newRate - 1
                                               &&
                                               item.Rate <= newRate + 1
                                               && item.Streams == 1
                                               && item.BSSMode.Equals("ax")
                                               select item).FirstOrDefault();
                        }
                        else
                        {
                            // Every mode except be and ax, ac included, searches the n rows here.
                            matchedMCSIndex = (from item in _dbContext.MCSIndexModel
                                               where item.Rate >= newRate - 1
                                               &&
                                               item.Rate <= newRate + 1
                                               && item.Streams == 1
                                               && item.BSSMode.Equals("n")
                                               select item).FirstOrDefault();
                        }
                    }

                    // save in cache
                    if (matchedMCSIndex != null)
                    {
                        MCSIndexCache[cacheKey] = matchedMCSIndex;
                    }
                }

                if (matchedMCSIndex != null)
                {
                    // The returned index column follows the mode: be and ac read VHTIndex, ax
                    // reads HEIndex, anything else reads HTIndex.
                    if ("ac".Equals(mode) || "be".Equals(mode))
                    {
                        hti = (int)matchedMCSIndex.VHTIndex;
                    }
                    else if ("ax".Equals(mode))
                    {
                        hti = (int)matchedMCSIndex.HEIndex;
                    }
                    else
                    {
                        hti = (int)matchedMCSIndex.HTIndex;
                        // An n row without an HT index (-1) falls back to its VHTIndex.
                        if (hti == -1)
                        {
                            hti = (int)matchedMCSIndex.VHTIndex;
                        }
                        else if (streams > 1)
                        {
                            // HT indices run across streams in blocks of eight, so the
                            // single-stream index is shifted by stream count: index 7 with 3
                            // streams gives 7 + 8 × 2 = 23.
                            hti = hti + (8 * (streams - 1));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            return hti;
        }
    }
}
