/*
 * Tests SQL generation and schema registration. Insert and update statements are built from the
 * Act and Expertise mappings of a fresh ActsDb schema and compared as text. A separate test
 * registers one of two types that navigate to each other and checks that both get mappings linked
 * to one another.
 */
using DbFramework;
using Xunit;

namespace ActsExpertise.Tests
{
    /// <summary>
    /// Parent and Child point at each other, so registering Parent must reach Child and lead back
    /// to the Parent mapping already made.
    /// </summary>
    [Table("Parents")]
    public class Parent
    {
        [Column("Id", true)] public int Id { get; set; }
        [Column("ChildId")] public int ChildId { get; set; }
        [Navigation("ChildId", "Id")] public Child Child { get; set; }
    }

    [Table("Children")]
    public class Child
    {
        [Column("Id", true)] public int Id { get; set; }
        [Column("ParentId")] public int ParentId { get; set; }
        [Navigation("ParentId", "Id")] public Parent Parent { get; set; }
    }

    public class SqlGeneratorTests
    {
        private static TypeMapping Mapping<T>()
        {
            // A new ActsDb is built on every call, so no schema state carries between tests.
            return new ActsDb().Schema.TableBindings[typeof(T)];
        }

        [Fact]
        public void InsertOfActLeavesOutIdentityAndReturnsNewId()
        {
            var sql = SqlGenerator.GetInsertSql(Mapping<Act>());

            Assert.StartsWith("insert Acts (MedOrgCode,ExpertId,ExpTypeId,MTypeId,ReasonId,", sql);
            Assert.Contains(") values (@MedOrgCode,@ExpertId,@ExpTypeId,@MTypeId,@ReasonId,", sql);
            // Id is absent from the inserted columns; the statement's final select returns the new
            // key instead.
            Assert.DoesNotContain("@Id,", sql);
            Assert.EndsWith("@Recommendation); select cast(scope_identity() as int)", sql);
        }

        [Fact]
        public void TypesThatNavigateToEachOtherAreRegistered()
        {
            var schema = new DbSchema();
            schema.RegisterType(typeof(Parent));

            var parent = schema.TableBindings[typeof(Parent)];
            var child = parent.NavigationProperties[0].TargetTable;
            Assert.Equal("Children", child.TableName);
            // Same checks object identity: the back-navigation must reuse Parent's mapping, not a
            // second copy.
            Assert.Same(parent, child.NavigationProperties[0].TargetTable);
            Assert.Equal("Parents.Id", child.NavigationProperties[0].TargetColumn.FullName);
        }

        [Fact]
        public void UpdateOfExpertiseSetsColumnsByIdentity()
        {
            var sql = SqlGenerator.GetUpdateSql(Mapping<Expertise>());

            Assert.Equal("update Expertises set SanctionId=@SanctionId,ActId=@ActId,UseFine=@UseFine,ForeignId=@ForeignId,"
                + "ViolationComment=@ViolationComment,CodeOsnDiag=@CodeOsnDiag,OsnDiag=@OsnDiag,DopDiag=@DopDiag,"
                + "Doctor=@Doctor,nfptp=@nfptp where Id=@Id", sql);
        }
    }
}
