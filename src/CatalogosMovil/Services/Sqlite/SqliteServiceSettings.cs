/*
 * Stores user settings as named UserSetting rows in the shared SQLite file. Insert upserts by Name
 * rather than by Id, and GetSetting and GetSettingText read a setting back by that name.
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
    public class SqliteServiceSettings
    {
        private SQLiteConnection _sqlCon;

        public SqliteServiceSettings()
        {
            var dependencyService = DependencyService.Get<IPathService>();
            var dbPath = dependencyService.GetDatabasePath();
            _sqlCon = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true);
            CreateDatabase();
        }

        public void CreateDatabase()
        {
            _sqlCon.CreateTable<UserSetting>(CreateFlags.None);
        }

        public IList<UserSetting> GetAll()
        {
            return _sqlCon.GetAllWithChildren<UserSetting>();
        }

        /// <summary>
        /// When a row with this Name already exists, its Id is copied onto the incoming object so
        /// that Update overwrites that row instead of adding a duplicate.
        /// </summary>
        public void Insert(UserSetting userSetting)
        {
            var it = _sqlCon.Table<UserSetting>().Where(x => x.Name == userSetting.Name).FirstOrDefault();
            if (it == null)
            {
                _sqlCon.InsertWithChildren(userSetting, recursive: true);
            }
            else
            {
                userSetting.Id = it.Id;
                _sqlCon.Update(userSetting);
            }
        }

        public UserSetting GetSetting(string setting_name)
        {
            return _sqlCon.Table<UserSetting>().Where(x => x.Name == setting_name).FirstOrDefault();
        }

        /// <summary>
        /// Returns the stored Value, or an empty string when no setting has that name.
        /// </summary>
        public string GetSettingText(string setting_name)
        {
            var query = "";
            var itemConsult = _sqlCon.Table<UserSetting>().Where(x => x.Name == setting_name).FirstOrDefault();
            if (itemConsult != null)
            {
                query = itemConsult.Value;
            }

            return query;
        }
    }
}
