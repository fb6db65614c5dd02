/*
 * Records, for each module name, whether that module's data has been updated, in an Update table
 * of the shared SQLite file. Insert upserts by Module, and GetUpdate reads the Updated flag for a
 * module.
 */
using System.Collections.Generic;
using System.Linq;
using CatalogosMovil.Helpers;
using CatalogosMovil.Models;
using SQLite;
using SQLiteNetExtensions;
using SQLiteNetExtensions.Extensions;
using Microsoft.Maui.Controls;


namespace CatalogosMovil.Services.Sqlite
{
    class SqliteServiceUpdates
    {
        private SQLiteConnection _sqlCon;

        public SqliteServiceUpdates()
        {
            var dependencyService = DependencyService.Get<IPathService>();
            var dbPath = dependencyService.GetDatabasePath();
            _sqlCon = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true);
            CreateDatabase();
        }

        public void CreateDatabase()
        {
            _sqlCon.CreateTable<Update>(CreateFlags.None);
        }

        public IList<Update> GetAll()
        {
            return _sqlCon.GetAllWithChildren<Update>();
        }

        public void Insert(Update update)
        {
            var it = _sqlCon.Table<Update>().Where(x => x.Module == update.Module).FirstOrDefault();
            if (it == null)
            {
                _sqlCon.InsertWithChildren(update, recursive: true);
            }
            else
            {
                // Reusing the stored row's Id makes Update overwrite that module's entry instead
                // of inserting a second one.
                update.Id = it.Id;
                _sqlCon.Update(update);
            }
        }

        public Update Select(int id)
        {
            return _sqlCon.Table<Update>().Where(x => x.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Looks up by Module, whatever the parameter is called. Returns false both when the module
        /// has no row and when its flag is false.
        /// </summary>
        public bool GetUpdate(string setting_name)
        {
            var query = false;
            var itemConsult = _sqlCon.Table<Update>().Where(x => x.Module == setting_name).FirstOrDefault();
            if (itemConsult != null)
            {
                query = itemConsult.Updated;
            }

            return query;
        }
    }
}
