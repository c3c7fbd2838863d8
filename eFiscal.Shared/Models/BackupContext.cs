/*
 * Mirrors the fiscal tables into a second database and keeps each row's source ID. Backup syncs
 * the tables one after another, each through Copy. Copy loads the whole backup table keyed by ID
 * and streams the source rows. It updates the rows whose IDs match, adds the new ones and deletes
 * whatever is left over, then saves that table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;

namespace eFiscal.Shared.Models
{
    /// <summary>
    /// The backup database (connection string "BackupDbContext"): the same tables as <see cref="FiscalContext"/>,
    /// with the IDs kept as they are in the fiscal database.
    /// </summary>
    public class BackupContext : DbContext
    {
        static BackupContext()
        {
            // A null initializer stops EF from creating or checking the backup schema, so the
            // tables must already exist.
            Database.SetInitializer<BackupContext>(null);
        }

        public BackupContext() : base("name=BackupDbContext")
        {
        }

        public DbSet<FiscalRequest> fiscRequests { get; set; }
        public DbSet<Setting> fiscSettings { get; set; }
        public DbSet<ENU> fiscENU { get; set; }
        public DbSet<FiscalData> fiscData { get; set; }
        public DbSet<FiscalMisc> fiscMisc { get; set; }
        public DbSet<Operator> fiscOperators { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // With DatabaseGeneratedOption.None, EF inserts the ID it is given. Rows that Copy
            // adds then keep their fiscal-database IDs, so the next run can match them by ID.
            modelBuilder.Entity<FiscalRequest>().Property(a => a.ID).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<Setting>().Property(a => a.ID).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<ENU>().Property(a => a.ID).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<FiscalData>().Property(a => a.ID).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<FiscalMisc>().Property(a => a.ID).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<Operator>().Property(a => a.ID).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
        }

        /// <summary>Makes every fiscal table here the same as in <paramref name="source"/>: new rows are added,
        /// changed rows updated and rows gone from the source removed.</summary>
        public void Backup(FiscalContext source)
        {
            // Each table is saved by its own Copy call. If one call fails, the tables copied
            // before it have already been written.
            Copy(source.fiscENU, fiscENU, a => a.ID);
            Copy(source.fiscSettings, fiscSettings, a => a.ID);
            Copy(source.fiscOperators, fiscOperators, a => a.ID);
            Copy(source.fiscMisc, fiscMisc, a => a.ID);
            Copy(source.fiscData, fiscData, a => a.ID);
            Copy(source.fiscRequests, fiscRequests, a => a.ID);
        }

        private void Copy<T>(DbSet<T> from, DbSet<T> to, Func<T, int> id) where T : class
        {
            // All backup rows are tracked by this context. ToDictionary throws if two rows share
            // an ID.
            Dictionary<int, T> kept = to.ToDictionary(id);
            // Source rows are read untracked, so they can be added straight to this context.
            foreach (T row in from.AsNoTracking())
            {
                T old;
                if (kept.TryGetValue(id(row), out old))
                {
                    // Copies every scalar value of the source row onto the tracked backup row;
                    // SaveChanges then updates that row.
                    Entry(old).CurrentValues.SetValues(row);
                    // Matched IDs are removed, so only rows missing from the source stay in kept.
                    // For example, backup {1,2,3} and source {2,3,4}: 2 and 3 are updated, 4 is
                    // added and 1 is deleted.
                    kept.Remove(id(row));
                }
                else
                {
                    to.Add(row);
                }
            }
            to.RemoveRange(kept.Values);
            SaveChanges();
        }
    }
}
