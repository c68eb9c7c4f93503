/*
 * Loads a terminal and the list of stores through a TerminalService backed by a local terminal
 * repository, and attaches the requested store to the terminal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using LSRetail.Omni.Domain.DataModel.Base.Setup;
using LSRetail.Omni.Domain.DataModel.Base.Setup.SpecialCase;
using LSRetail.Omni.Domain.Services.Inventory.Terminals;
using LSRetail.Omni.Infrastructure.Data.SQLite.Inventory.Terminals;

namespace Presentation.Models
{
    public class TerminalModel : BaseModel
    {
        private TerminalService terminalService;

        public TerminalModel(Context context) : base(context)
        {
            terminalService = new TerminalService(new TerminalRepository());
        }
        /// <summary>
        /// The store is matched by id in the full store list and is null when none matches. If the
        /// terminal lookup returns null, setting Store throws, and that case falls into the catch
        /// as well, which returns an UnknownTerminal carrying the requested id.
        /// </summary>
        public async Task<Terminal> GetTerminal(string terminalId, string storeId)
        {
            Terminal terminal = null;
            try
            {
                terminal = await terminalService.TerminalGetByIdAsync(terminalId);
                var stores = await terminalService.StoreGetListAsync();
                terminal.Store = stores.FirstOrDefault(x => x.Id == storeId);


            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
                terminal = new UnknownTerminal(terminalId);
            }
            return terminal;
        }

        /// <summary>
        /// Returns an empty list rather than null on failure, so callers can enumerate the result
        /// without a null check.
        /// </summary>
        public async Task<List<Store>> StoresGetAll()
        {
            List<Store> stores = new List<Store>();
            try
            {
                stores = await terminalService.StoreGetListAsync();

            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);                
            }
            return stores;
        }
    }
}
