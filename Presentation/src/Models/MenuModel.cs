/*
 * Loads the menu tree for a staff member through a MenuService backed by a local menu repository.
 */
using System;
using System.Threading.Tasks;

using Android.Content;

using LSRetail.Omni.Domain.DataModel.Base.Setup;
using LSRetail.Omni.Domain.DataModel.Inventory;
using LSRetail.Omni.Domain.DataModel.Inventory.Menus;
using LSRetail.Omni.Domain.Services.Base;
using LSRetail.Omni.Domain.Services.Inventory.Menus;
using LSRetail.Omni.Inventory.Infrastructure.Data.Sqlite.Menus;
using LSRetail.Omni.Infrastructure.Data.SQLite;

namespace Presentation.Models
{
    class MenuModel : BaseModel
    {
        private MenuService menuService;

        public MenuModel(Context context) : base(context)
        {
            menuService = new MenuService(new MenuRepository());
        }

        /// <summary>
        /// Returns null when loading fails, after the error has been shown through
        /// HandleUIExceptionAsync.
        /// </summary>
        public async Task<MenuTree> GetMenuTree(Staff staff)
        {
            MenuTree menuTree = null;
            
            try
            {
                menuTree = await menuService.MenuTreeGetAsync(staff);
            }
            catch (Exception x)
            {
                await HandleUIExceptionAsync(x);
            }

            return menuTree;
        }
    }
}
