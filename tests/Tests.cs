/*
 * Checks the MVC helpers against the in-memory server. Each user's helpers return that user's own
 * context objects, and LINQ queries translate to qualifications that return the matching entries.
 */
using Valravia.PELNELIX.MVCExtensions;
using Valravia.PELNELIX.NRemedy;
using Valravia.PELNELIX.NRemedy.Linq;
using Valravia.PELNELIX.NRemedy.MVC;
using Xunit;

public class Ticket : ARBaseForm
{
    public int Priority { get; set; }
    public string Summary { get; set; }
}

public class Tests
{
    private static Base SignIn(string identity)
    {
        // Every context logs in to server "test", so all signed-in users share one store. Setting
        // the indexer replaces any earlier context for the identity.
        ARLoginContextPool.Instance[identity] = new ARLoginContext("test", identity, "secret");
        return new Base { UserIdentify = identity };
    }

    [Fact]
    public void SessionHelpersReachTheUsersOwnContext()
    {
        Base alice = SignIn("alice");
        IARServer server = alice.GetARLoginContext().ServerInstance;
        Assert.Same(server, alice.GetARServer());
        Assert.Same(server.BMCServer, alice.GetBMCServer());
        // Bob's context owns a separate ARServer, even though it names the same server.
        Assert.NotSame(server, SignIn("bob").GetARServer());
        Assert.Throws<KeyNotFoundException>(() => new Base { UserIdentify = "nobody" }.GetARServer());
    }

    [Fact]
    public void QueryHelpersTranslateAndRunAsTheUser()
    {
        Base user = SignIn("carol");
        for (int priority = 0; priority < 4; priority++)
        {
            user.GetBMCServer().CreateEntry("Ticket", new() { { "Priority", priority }, { "Summary", "s" + priority } });
        }
        int min = 2;
        IQueryable<Ticket> query = user.GetARSet<Ticket>().Where(t => t.Priority >= min && t.Summary != "s2" || t.Priority == 0);
        Assert.Equal("((('Priority' >= 2) AND ('Summary' != \"s2\")) OR ('Priority' = 0))", user.GetQualification(query));
        Assert.Equal(user.GetQualification(query), ((TranslateResult)user.GetTranslateResult(query)).Qualification);
        // Of priorities 0 to 3, only 3 passes both ">= 2" and "not s2", and 0 passes the OR
        // branch, which gives s0 and s3.
        Assert.Equal(new[] { "s0", "s3" }, ((List<Ticket>)user.GetResult<Ticket>(query)).Select(t => t.Summary));
        Assert.Equal(new[] { 2, 3 }, user.GetARProxy<Ticket>().GetEntryList("'Priority' > 1").Select(t => t.Priority));
        Assert.Throws<NotSupportedException>(() => user.GetQualification(query.OrderBy(t => t.Priority)));
    }
}
