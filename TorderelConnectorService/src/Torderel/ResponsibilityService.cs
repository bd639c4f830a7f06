/*
 * Loads the distinct areas of responsibility from the server on a background task and publishes
 * them in a list. Callers start the load with UpdateAsync, then either poll UpdateFinished or
 * subscribe to OnUpdatedFinished. The event fires on the background thread after the list is
 * refilled.
 */
using DE.Zalritec.Torderel.TorderelLib.Api;
using DE.Zalritec.Torderel.TorderelLib.Exceptions;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DE.Zalritec.Torderel.TorderelLib.Model;

namespace TorderelConnectorService.Torderel
{
    public class ResponsibilityService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ResponsibilityService));

        private readonly ResponsibilityApi responsibilityApi;

        /// <summary>
        /// The same list instance is cleared and refilled in place, so callers holding a reference
        /// see the new contents.
        /// </summary>
        public List<string> Responsibilities { get; } = new();

        public event Action OnUpdatedFinished;

        public bool UpdateFinished { get; private set; } = false;

        public ResponsibilityService(ResponsibilityApi responsibilityApi)
        {
            this.responsibilityApi = responsibilityApi;
        }

        public void UpdateAsync()
        {
            // The task is not returned, so callers cannot await it; they depend on the flag or the
            // event.
            Task.Run(() =>
            {
                try
                {
                    log.Info("Updating responsibilities");
                    var responsibilityInfos = responsibilityApi.GetResponsibilities();
                    // Distinct collapses repeated names; infos named Tax, Tax and Audit give two
                    // entries.
                    var responsibilities =
                        responsibilityInfos.Select(resp => resp.AreaOfResponsibilityName).Distinct().ToList();
                    Responsibilities.Clear();
                    Responsibilities.AddRange(responsibilities);

                    // UpdateFinished is set before the handlers run, so they already see it as true.
                    UpdateFinished = true;
                    OnUpdatedFinished?.Invoke();
                }
                catch (Exception ex)
                {
                    // When fetching fails the previous list stays and UpdateFinished is not set.
                    log.Warn(ex);
                }
            });
        }
    }
}
