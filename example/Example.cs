/*
 * Loads "Incident" entries from standard input as user "demo", then prints the qualification and
 * the summaries of entries whose priority is at least the first argument.
 */
#:project ../src
#:property Nullable=disable
using Valravia.PELNELIX.MVCExtensions;
using Valravia.PELNELIX.NRemedy;
using Valravia.PELNELIX.NRemedy.MVC;

ARLoginContextPool.Instance["demo"] = new ARLoginContext("localhost", "demo", "demo");
Base controller = new Base { UserIdentify = "demo" };
string line;
while ((line = Console.ReadLine()) != null)
{
    // Each line must be a priority, a space, then the summary, and splitting at most once lets the
    // summary keep its spaces, so "3 disk full" gives priority 3 and summary "disk full".
    string[] parts = line.Split(' ', 2);
    controller.GetBMCServer().CreateEntry("Incident", new() { { "Priority", int.Parse(parts[0]) }, { "Summary", parts[1] } });
}
int min = int.Parse(args[0]);
IQueryable<Incident> query = controller.GetARSet<Incident>().Where(i => i.Priority >= min);
Console.WriteLine(controller.GetQualification(query));
foreach (Incident incident in (List<Incident>)controller.GetResult<Incident>(query))
{
    Console.WriteLine(incident.Summary);
}

public class Incident : ARBaseForm
{
    public int Priority { get; set; }
    public string Summary { get; set; }
}
