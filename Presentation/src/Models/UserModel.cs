/*
 * Logs a staff member on through a TerminalService backed by a local terminal repository, and on
 * success stores the returned staff on the application's current terminal.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using LSRetail.Omni.Domain.DataModel.Base.Auth;
using LSRetail.Omni.Domain.DataModel.Base.RPCResult;
using LSRetail.Omni.Domain.DataModel.Base.Setup;
using LSRetail.Omni.Domain.DataModel.Base.Setup.SpecialCase;
using LSRetail.Omni.Domain.DataModel.Inventory;
using LSRetail.Omni.Domain.Services.Inventory.Terminals;
using LSRetail.Omni.Infrastructure.Data.SQLite.Inventory.Terminals;

namespace Presentation.Models
{
    public class UserModel : BaseModel
    {
        private TerminalService terminalService;
        public UserModel(Context context) : base(context)
        {
            terminalService = new TerminalService(new TerminalRepository());

        }
        /// <summary>
        /// A null response, a false LogonResult or an UnknownStaff all show the wrong user id or
        /// password error and return false. Any exception, including one from setting staff when
        /// AppData.Terminal is null, is also shown and returns false.
        /// </summary>
        public async Task<bool> Login(string username, string password, bool loginFromPos)
        {
            bool success = false;
            try
            {
                LogonRequest request = new LogonRequest()
                {
                    StaffId = username,
                    Password = password,
                    LoginFromPos = loginFromPos,
                };

                var response = await terminalService.StaffLogOnAsync(request);
                if (response == null || 
                    !response.LogonResult || 
                    response.Staff is UnknownStaff)
                {
                    await HandleUIExceptionAsync(new InventoryException(InventoryErrorCode.WrongUserIdOrPassword));
                }
                else
                {
                    AppData.Terminal.Staff = response.Staff;
                    success = true;
                }
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
            }

            return success;
        }
    }
}
