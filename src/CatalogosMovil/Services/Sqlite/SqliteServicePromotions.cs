/*
 * Stores promotion categories, promotions and promotion details in the shared SQLite file located
 * through IPathService, and creates the three tables when the service is constructed. Insert
 * upserts a category and walks its promotions and their details, inserting or updating each one by
 * Id. The Delete methods prune every row whose Id is missing from the comma-separated lists they
 * are given. The read methods load rows with their children through SQLiteNetExtensions.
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
    class SqliteServicePromotions
    {
        private SQLiteConnection _sqlCon;

        public SqliteServicePromotions()
        {
            var dependencyService = DependencyService.Get<IPathService>();
            var dbPath = dependencyService.GetDatabasePath();
            _sqlCon = new SQLiteConnection(dbPath, storeDateTimeAsTicks: true);
            CreateDatabase();
        }

        public void CreateDatabase()
        {
            _sqlCon.CreateTable<PromotionCategory>(CreateFlags.None);
            _sqlCon.CreateTable<Promotion>(CreateFlags.None);
            _sqlCon.CreateTable<PromotionDetail>(CreateFlags.None);
        }

        public IList<PromotionCategory> GetAll()
        {
            return _sqlCon.GetAllWithChildren<PromotionCategory>();
        }

        /// <summary>
        /// Any exception from the lookup, such as the one thrown when no promotion has that Id, is
        /// turned into a null result.
        /// </summary>
        public Promotion GetPromotionById(int id)
        {
            try
            {
                return _sqlCon.GetWithChildren<Promotion>(id);
            }
            catch
            {
                return null;
            }
        }
        public IList<Promotion> GetPromotions()
        {
            return _sqlCon.GetAllWithChildren<Promotion>();
        }
        public IList<PromotionDetail> GetPromotionDetails()
        {
            return _sqlCon.GetAllWithChildren<PromotionDetail>();
        }

        /// <summary>
        /// Prunes from the leaves up: details first, then promotions, then categories. Each table
        /// keeps only the ids in its own list. A null or empty list gives not in (), which matches
        /// every row and clears that table.
        /// </summary>
        public void DeleteCat(string details, string promos, string cat)
        {
            _sqlCon.Execute($"delete from PromotionsDetails where Id not in ({ToIdList(details)});");
            _sqlCon.Execute($"delete from Promotions where Id not in ({ToIdList(promos)});");
            _sqlCon.Execute($"delete from PromotionsCategories where Id not in ({ToIdList(cat)});");
        }

        /// <summary>
        /// Same pruning as DeleteCat, but categories are left untouched.
        /// </summary>
        public void DeleteProm(string details, string promos)
        {
            _sqlCon.Execute($"delete from PromotionsDetails where Id not in ({ToIdList(details)});");
            _sqlCon.Execute($"delete from Promotions where Id not in ({ToIdList(promos)});");
        }

        public void DeleteDetails(string details)
        {
            _sqlCon.Execute($"delete from PromotionsDetails where Id not in ({ToIdList(details)});");
        }

        /// <summary>
        /// Same filtering as in SqliteService: "1, a,2" becomes "1,2".
        /// </summary>
        private static string ToIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return "";
            }
            return string.Join(",", ids.Split(',').Select(s => s.Trim()).Where(s => int.TryParse(s, out _)));
        }

        public void TruncateDB()
        {
            _sqlCon.DeleteAll<Promotion>();
            _sqlCon.DeleteAll<PromotionCategory>();
            _sqlCon.DeleteAll<PromotionDetail>();
        }

        /// <summary>
        /// A category seen for the first time is written in one recursive call, together with its
        /// nested promotions and details. A known category has its row and relationship keys
        /// updated by UpdateWithChildren. The loops then handle each nested promotion and detail
        /// separately, inserting the ones that are missing and updating the ones that are stored.
        /// </summary>
        public void Insert(PromotionCategory item)
        {
            var it = _sqlCon.Table<PromotionCategory>().Where(x => x.Id == item.Id).FirstOrDefault();
            if (it == null)
            {
                _sqlCon.InsertWithChildren(item, recursive: true);
            }
            else
            {
                item.Id = it.Id;
                _sqlCon.UpdateWithChildren(item);
                foreach (Promotion p in item.Promotions)
                {
                    if (_sqlCon.Table<Promotion>().Where(x => x.Id == p.Id).FirstOrDefault() == null)
                    {
                        _sqlCon.InsertWithChildren(p, recursive: true);
                    }
                    else
                    {
                        _sqlCon.UpdateWithChildren(p);
                    }
                    // Details are visited for every promotion, including one that was just
                    // inserted recursively; that insert has already written its details, so the
                    // lookup finds them and they are updated.
                    foreach (PromotionDetail d in p.PromotionDetails)
                    {
                        if (_sqlCon.Table<PromotionDetail>().Where(x => x.Id == d.Id).FirstOrDefault() == null)
                        {
                            _sqlCon.InsertWithChildren(d, recursive: true);
                        }
                        else
                        {
                            _sqlCon.UpdateWithChildren(d);
                        }
                    }
                }
            }
        }
    }
}
