/*
 * Entity Framework Core context with two tables: reports, and request rows that the tests expect
 * to grow by one per create or update.
 */
using Microsoft.EntityFrameworkCore;

namespace Core.Antifraud.Storage
{
    public class AntifraudDbContext : DbContext, IAntifraudDbContext
    {
        /// <summary>
        /// The options come from the AddDbContext registration.
        /// </summary>
        public AntifraudDbContext(DbContextOptions<AntifraudDbContext> options) : base(options)
        {
        }

        public DbSet<StoredFraudReport> FraudReports { get; set; }
        public DbSet<StoredFraudReportRequest> FraudReportRequests { get; set; }
    }
}
