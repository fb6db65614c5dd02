/*
 * Keeps the local catalog cache in one SQLite file whose path comes from the platform
 * IPathService. The constructor opens a synchronous and an asynchronous connection to that file
 * and makes sure the Page, Catalog and VersionControl tables exist. Reads load catalogs and pages
 * together with their related children through SQLiteNetExtensions. InsertAsync upserts a catalog
 * and its pages, and the delete methods prune rows by id. VersionControl keeps its own history of
 * version numbers, separate from each catalog's Version column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CatalogosMovil.Helpers;
using CatalogosMovil.Models;
using SQLite;
using SQLiteNetExtensions;
using SQLiteNetExtensions.Extensions;
using Microsoft.Maui.Controls;
using Lock = CatalogosMovil.Helpers.Lock;
using Page = CatalogosMovil.Models.Page;

namespace CatalogosMovil.Services.Sqlite
{
    public class SqliteService
    {
        private static readonly AsyncLock MutexAsync = new AsyncLock();
        private static readonly Lock Mutex = new Lock();

        private SQLiteConnection _sqlCon;
        private SQLiteAsyncConnection _sqlConAsync;

        public SqliteService()
        {
            var dependencyService = DependencyService.Get<IPathService>();
            var dbPath = dependencyService.GetDatabasePath();

            // Both connections open the same file and store DateTime values as ticks, so rows
            // written through one connection can be read through the other.
            _sqlConAsync = new SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);
            _sqlCon = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true);

            // Running CreateDatabase here makes every new instance ensure its tables exist before
            // the first query; CreateTable creates a missing table and leaves an existing one in
            // place.
            CreateDatabase();
        }

        public void CreateDatabase()
        {
            _sqlCon.CreateTable<Page>(CreateFlags.None);
            _sqlCon.CreateTable<Catalog>(CreateFlags.None);
            _sqlCon.CreateTable<VersionControl>(CreateFlags.None);
        }

        public IList<Catalog> GetAll()
        {
            return _sqlCon.GetAllWithChildren<Catalog>();
        }

        public IList<Page> GetAllPages(int id)
        {
            return _sqlCon.GetAllWithChildren<Page>(x => x.CatalogId == id);
        }

        public int VerifyCatalogExist(int id)
        {
            // Returns a count, not a bool, so it is 0 when no catalog has that Id.
            return _sqlCon.GetAllWithChildren<Catalog>(x => x.Id == id).Count();
        }


        /// <summary>
        /// Upserts by Id. A catalog that is not yet stored is inserted on its own. An existing one
        /// is updated, and then each page is inserted or updated by its own Id. Pages missing from
        /// item.Pages are not removed here.
        /// </summary>
        public async Task InsertAsync(Catalog item)
        {
            var it = _sqlCon.Table<Catalog>().Where(x => x.Id == item.Id).FirstOrDefault();
            if (it == null)
            {
                await _sqlConAsync.InsertAsync(item);
            }
            else
            {
                item.Id = it.Id;
                await _sqlConAsync.UpdateAsync(item);
                foreach (Page p in item.Pages)
                {
                    if (_sqlCon.Table<Page>().Where(x => x.Id == p.Id).FirstOrDefault() == null)
                    {
                        await _sqlConAsync.InsertAsync(p);
                    }
                    else
                    {
                        await _sqlConAsync.UpdateAsync(p);
                    }
                }
            }
        }

        public Catalog GetById(int id)
        {
            return _sqlCon.GetWithChildren<Catalog>(id);
        }

        /// <summary>
        /// Keeps only the catalogs listed in the comma-separated ids and deletes pages first, then
        /// catalogs. For example, "3, 7" deletes every catalog except 3 and 7, and every page whose
        /// CatalogId is not 3 or 7. A null or empty ids becomes not in (), which SQLite treats as
        /// true for every row, so both tables are emptied.
        /// </summary>
        public void DeleteCatalog(string ids)
        {
            var idList = ToIdList(ids);
            _sqlCon.Execute($"delete from Pages where CatalogId not in ({idList});");
            _sqlCon.Execute($"delete from Catalogs where Id not in ({idList});");
        }

        /// <summary>
        /// Splits on commas, trims each piece, keeps only the pieces int.TryParse accepts and joins
        /// them again. For example, "4, x,12," becomes "4,12".
        /// </summary>
        private static string ToIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return "";
            }
            return string.Join(",", ids.Split(',').Select(s => s.Trim()).Where(s => int.TryParse(s, out _)));
        }

        /// <summary>
        /// Empties the three tables but keeps them, so the service stays usable without calling
        /// CreateDatabase again.
        /// </summary>
        public void TruncateDB()
        {
            _sqlCon.DeleteAll<Catalog>();
            _sqlCon.DeleteAll<Page>();
            _sqlCon.DeleteAll<VersionControl>();


        }

        public void Remove(Catalog item)
        {
            _sqlCon.Delete(item);
        }

        /// <summary>
        /// Highest Version across all VersionControl rows, or 0 when the table is empty.
        /// </summary>
        public int GetVersion()
        {
            int version = 0;
            var query = _sqlCon.Table<VersionControl>().OrderByDescending(x => x.Version).FirstOrDefault();
            if (query != null)
            {
                version = query.Version;
            }

            return version;
        }

        public int GetCatalogVersion(int catalogId)
        {
            var query = 0;
            var itemConsult = _sqlCon.Table<Catalog>().Where(x => x.Id == catalogId).FirstOrDefault();
            if (itemConsult != null)
            {
                query = itemConsult.Version;
            }

            return query;
        }

        public string GetPage(int catalogId)
        {
            var query = "";
            var itemConsult = _sqlCon.Table<Catalog>().Where(x => x.Id == catalogId).FirstOrDefault();
            if (itemConsult != null)
            {
                query = itemConsult.PagesLayouts;
            }

            return query;
        }

        /// <summary>
        /// Appends a new row instead of replacing one, and GetVersion then reads the largest value.
        /// An input of 5 gets the label "Versión numero: 5".
        /// </summary>
        public void AddVersion(int version_actual_admin)
        {
            var item = new VersionControl();

            item.Version = version_actual_admin;
            item.VersionName = "Versión numero: " + version_actual_admin;
            _sqlCon.Insert(item);

        }

        /// <summary>
        /// Removes only this catalog's pages; the catalog row stays until DeleteCatalog(int) runs.
        /// </summary>
        public void DeletePages(int catalogId)
        {
            _sqlCon.Execute($"delete from Pages where CatalogId = " + catalogId + ";");
        }

        public void DeleteCatalog(int catalogId)
        {
            _sqlCon.Execute($"delete from Catalogs where Id = " + catalogId + ";");
        }

        public bool ExistCatalog(int id)
        {
            if (_sqlCon.Table<Catalog>().Where(x => x.Id == id).Count() != 0)
            {
                return true;
            }
            return false;
        }
    }
}
