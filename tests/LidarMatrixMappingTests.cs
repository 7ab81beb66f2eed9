/*
 * Checks that the LINQ to SQL mapping of LidarMatrixDBDataContext has what the data migration
 * needs and agrees with the schema script. The first test reads the context's attribute mapping
 * for keys, columns and associations. The second reads lidar_matrix.sql from the output folder and
 * matches each mapped table's CREATE TABLE block against that mapping. Neither test queries the
 * database.
 */
using System;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RenriTor.ExportRawDataTools;
using Xunit;

namespace ExportRawDataTools.Tests
{
    public class LidarMatrixMappingTests
    {
        /// <summary>
        /// The data migration queries RawDatas and inserts copies of every column; the context's
        /// tables must map with their keys, and the associations must resolve.
        /// </summary>
        [Fact]
        public void MigrationTablesMapWithTheirKeysAndAssociations()
        {
            using (var context = new LidarMatrixDBDataContext())
            {
                // With no config file the context takes the built-in connection string, which
                // signs in with Windows authentication and holds no account.
                Assert.Contains("Integrated Security=True", context.Connection.ConnectionString);
                Assert.DoesNotContain("Password", context.Connection.ConnectionString);
                Assert.NotNull(context.RawDatas);
                Assert.NotNull(context.LUCs);
                Assert.NotNull(context.LUCAlgrithmParams);
                Assert.NotNull(context.ScanRecords);
                Assert.NotNull(context.BookMarks);
                MetaModel mapping = context.Mapping;

                MetaType raw = mapping.GetMetaType(typeof(RawData));
                Assert.Equal("dbo.RawDatas", raw.Table.TableName);
                // Assert.Equal compares sequences, so the key must list acquiredFrom before
                // acquiredAt.
                Assert.Equal(new[] { "acquiredFrom", "acquiredAt" }, raw.IdentityMembers.Select(m => m.Name));
                var columns = raw.PersistentDataMembers.Where(m => !m.IsAssociation).Select(m => m.Name);
                // The two excluded names are RawData's only public properties that are not
                // columns, so any other new property has to be mapped as a column or this fails.
                var properties = typeof(RawData).GetProperties().Select(p => p.Name).Except(new[] { "RawData1", "RawData2" });
                Assert.Equal(properties.OrderBy(n => n), columns.OrderBy(n => n));
                // Each association of RawData joins on the same two key members, and exactly one
                // of them is the foreign-key side.
                Assert.All(raw.Associations, a => Assert.Equal(new[] { "acquiredFrom", "acquiredAt" }, a.OtherKey.Select(k => k.Name)));
                Assert.Single(raw.Associations, a => a.IsForeignKey);

                // LUC and LUCAlgrithmParam have one association each way: LUC.ID joins
                // LUCAlgrithmParam.LUCID, and the reverse side holds the foreign key back to ID.
                Assert.Equal(new[] { "ID" }, mapping.GetMetaType(typeof(LUC)).IdentityMembers.Select(m => m.Name));
                MetaAssociation toParams = mapping.GetMetaType(typeof(LUC)).Associations.Single();
                Assert.Equal(typeof(LUCAlgrithmParam), toParams.OtherType.Type);
                Assert.Equal("LUCID", toParams.OtherKey.Single().Name);
                MetaAssociation toLuc = mapping.GetMetaType(typeof(LUCAlgrithmParam)).Associations.Single();
                Assert.True(toLuc.IsForeignKey);
                Assert.Equal("ID", toLuc.OtherKey.Single().Name);

                Assert.Equal(new[] { "acquiredFrom", "startAt" }, mapping.GetMetaType(typeof(ScanRecord)).IdentityMembers.Select(m => m.Name));
                Assert.Equal(new[] { "id" }, mapping.GetMetaType(typeof(BookMark)).IdentityMembers.Select(m => m.Name));
            }
        }

        /// <summary>
        /// lidar_matrix.sql must create every mapped table with each mapped column in its mapped
        /// type and the mapped primary key, or the migration fails against a new database.
        /// </summary>
        [Fact]
        public void SchemaScriptCreatesEveryMappedTableWithItsColumnsAndKey()
        {
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lidar_matrix.sql"));
            using (var context = new LidarMatrixDBDataContext())
            {
                foreach (MetaTable table in context.Mapping.GetTables())
                {
                    // The header must match exactly, e.g. "CREATE TABLE dbo.RawDatas (", including
                    // the table's schema prefix.
                    string create = "CREATE TABLE " + table.TableName + " (";
                    Assert.Contains(create, script);
                    string body = script.Substring(script.IndexOf(create));
                    // The body ends at the first ");" after the header, so the primary key line
                    // must come before it.
                    body = body.Substring(0, body.IndexOf(");"));
                    var columns = table.RowType.PersistentDataMembers.Where(m => !m.IsAssociation).ToArray();
                    // This counts lines that begin with four spaces, a word and a space but not
                    // CONSTRAINT; "    acquiredAt DATETIME NOT NULL," counts and a constraint line
                    // does not. An unmapped extra column therefore fails the test.
                    Assert.Equal(columns.Length, Regex.Matches(body, "^    (?!CONSTRAINT )\\w+ ", RegexOptions.Multiline).Count);
                    Assert.All(columns, m => Assert.Contains("    " + m.MappedName + " " + m.DbType + ",", body));
                    // The key columns appear in identity order, joined by ", ".
                    Assert.Contains("PRIMARY KEY (" + string.Join(", ", table.RowType.IdentityMembers.Select(m => m.MappedName)) + ")", body);
                }
            }
        }
    }
}
