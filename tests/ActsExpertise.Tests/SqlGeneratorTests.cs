using DbFramework;
using Xunit;

namespace ActsExpertise.Tests
{
    public class SqlGeneratorTests
    {
        private static TypeMapping Mapping<T>()
        {
            return new ActsDb().Schema.TableBindings[typeof(T)];
        }

        [Fact]
        public void InsertOfActLeavesOutIdentityAndReturnsNewId()
        {
            var sql = SqlGenerator.GetInsertSql(Mapping<Act>());

            Assert.StartsWith("insert Acts (MedOrgCode,ExpertId,ExpTypeId,MTypeId,ReasonId,", sql);
            Assert.Contains(") values (@MedOrgCode,@ExpertId,@ExpTypeId,@MTypeId,@ReasonId,", sql);
            // Id is an identity column, so the insert leaves it out and the batch returns
            // scope_identity() as the new Id.
            Assert.DoesNotContain("@Id,", sql);
            Assert.EndsWith("@Recommendation); select cast(scope_identity() as int)", sql);
        }

        [Fact]
        public void UpdateOfExpertiseSetsColumnsByIdentity()
        {
            var sql = SqlGenerator.GetUpdateSql(Mapping<Expertise>());

            // Every mapped column but Id is set, in mapping order, and Id alone picks the row.
            Assert.Equal("update Expertises set SanctionId=@SanctionId,ActId=@ActId,UseFine=@UseFine,ForeignId=@ForeignId,"
                + "ViolationComment=@ViolationComment,CodeOsnDiag=@CodeOsnDiag,OsnDiag=@OsnDiag,DopDiag=@DopDiag,"
                + "Doctor=@Doctor,nfptp=@nfptp where Id=@Id", sql);
        }
    }
}
