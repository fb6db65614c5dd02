/*
 * Records the topics the app is subscribed to in a TopicsSubscribes table of the shared SQLite
 * file, looking rows up by their Topic text. Insert adds or updates a topic, Select and Delete
 * find rows by topic, and GetAll lists the stored topics.
 */
using System;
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
    class SqliteServiceTopicsSubscribes
    {
        private SQLiteConnection _sqlCon;

        public SqliteServiceTopicsSubscribes()
        {
            var dependencyService = DependencyService.Get<IPathService>();
            var dbPath = dependencyService.GetDatabasePath();
            _sqlCon = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true);
            CreateDatabase();
        }

        public void CreateDatabase()
        {
            _sqlCon.CreateTable<TopicsSubscribes>(CreateFlags.None);
        }

        public IList<TopicsSubscribes> GetAll()
        {
            // Leaves out the row whose Topic is exactly "catalogos". The filter runs in memory
            // after every row has been loaded.
            return _sqlCon.GetAllWithChildren<TopicsSubscribes>().Where(x => x.Topic != "catalogos").ToList();
        }

        public void Insert(TopicsSubscribes topic)
        {
            var it = _sqlCon.Table<TopicsSubscribes>().Where(x => x.Topic == topic.Topic).FirstOrDefault();
            if (it == null)
            {
                _sqlCon.InsertWithChildren(topic, recursive: true);
            }
            else
            {
                // Update locates the row by the primary key already set on topic; the matched
                // row's Id is not copied onto it.
                _sqlCon.Update(topic);
            }
        }

        public TopicsSubscribes Select(string topic)
        {
            // Both sides are trimmed before the comparison, so " news " finds a row stored as
            // "news". Delete, by contrast, matches the exact text.
            return _sqlCon.Table<TopicsSubscribes>().Where(x => x.Topic.Trim() == topic.Trim()).FirstOrDefault();
        }

        public void Delete(string topic)
        {
            // The topic is passed as a bound parameter, so it is matched literally rather than
            // spliced into the SQL.
            _sqlCon.Execute("delete from TopicsSubscribes where Topic = ?;", topic);
        }
    }
}
