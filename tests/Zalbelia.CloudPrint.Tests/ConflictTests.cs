using Zalbelia.DataStructure;
using Zalbelia.Utils.Global;

namespace Zalbelia.CloudPrint.Tests;

public class ConflictTests
{
    private record Need(string Type, string ShowText) : IAction
    {
        public BaseMessage ToBaseError(string field) => new(Type, $"{field} {ShowText}");
    }

    private static readonly Need NameRequired = new("Required", "needs a name");

    private static IEntityConflict<string, string, Need> Order(string value) => ConflictExt.Return<string, Need>(value);

    [Fact]
    public void ActionRequiredMakesTheCheckFatalWithOneErrorPerField()
    {
        var checkedOrder = Order("order")
            .Check(new CheckValueInfo("name"), _ => new ActionRequired<Need>(NameRequired))
            .Check(new CheckValueInfo("name"), _ => new ActionRequired<Need>(NameRequired))
            .Check(new CheckValueInfo("size"), _ => new Success<Need>());

        var issue = Assert.IsAssignableFrom<IEntityConflictIssue<string, string, Need>>(checkedOrder);
        Assert.Equal(["name"], issue.Issues.Keys);
        Assert.Equal(2, issue.Issues["name"].ActionRequired.Count);
        var result = Assert.IsAssignableFrom<IResultError<string>>(checkedOrder.ToResult());
        Assert.Equal(new BaseMessage("Required", "name needs a name"), Assert.Single(result.Errors));
        var api = Assert.IsAssignableFrom<IResultError<string>>(checkedOrder.ToResultApi());
        Assert.Equal(new BaseMessage("needs a name", "name: needs a name"), Assert.Single(api.Errors));
    }

    [Fact]
    public void WarningsKeepTheResultUntilAFatalConflict()
    {
        var warned = Order("order").Check(new CheckValueInfo("name", "Name"),
            _ => new Warning<Need>(NameRequired, [new BaseMessage("Short")]));

        Assert.Equal(EntityConflictType.IssuePartialSuccess, warned.Type);
        Assert.Equal("order", warned.ToResult().Unwrap());
        Assert.Equal("Name", ((IEntityConflictIssue<string, string, Need>)warned).Issues["name"].ShowName);

        var failed = warned.Check(new CheckValueInfo("size"), _ => new ConflictFatal<Need>([new BaseMessage("TooBig")]));
        Assert.Equal(EntityConflictType.Issue, failed.Type);
        Assert.True(((IEntityConflictIssue<string, string, Need>)failed).IsFatal("size"));
        Assert.IsAssignableFrom<IResultError<string>>(failed.ToResult());
    }

    [Fact]
    public void SelectResultCarriesWarningsAndErrorsOfTheResult()
    {
        var warned = Order("order").SelectResult(v => Result.Warning(v.Length, [new BaseMessage("Rounded")]));
        var warning = Assert.IsAssignableFrom<IResultWarning<int>>(warned.ToResult());
        Assert.Equal(5, warning.Value);
        Assert.Equal("Rounded", warning.Warnings.Single().Type);

        var failed = warned.SelectResult(_ => Result.Fatal<int>([new BaseMessage("Gone")], [new BaseMessage("Late")]));
        var error = Assert.IsAssignableFrom<IResultError<int>>(failed.ToResult());
        Assert.Equal(["Gone"], error.Errors.Select(e => e.Type));
        Assert.Equal(["Rounded", "Late"], error.Warnings.Select(e => e.Type));
    }

    [Fact]
    public void ConflictIssuesCombineAndApiMessagesBecomeConflicts()
    {
        var first = new ConflictIssues<Need>("First", new(), [], [], [], []);
        var combined = first.Combine(new ConflictIssues<Need>("Second", new(), [new ActionRequired<Need>(NameRequired)], [], [], []))
            .Add(new ConflictFatal<Need>([new BaseMessage("Bad")]));
        Assert.Equal("First", combined.ShowName);
        Assert.Single(combined.ActionRequired);
        Assert.True(combined.IsFatal);
        Assert.False(first.IsFatal);

        ApiResultMessage Message(ApiResultMessageType type) =>
            new() { Type = type, Token = "Token", Message = "text", TokenData = new() { ["id"] = "7" } };
        Assert.Equal(ConflictType.Fatal, Message(ApiResultMessageType.Error).From<Need>().Type);
        var occurred = Assert.IsType<Warning<Need>>(Message(ApiResultMessageType.ErrorOccurred).From<Need>());
        Assert.Equal(new BaseMessage("Token", "text", new() { ["id"] = "7" }), occurred.Messages.Single());
        Assert.Equal(ConflictType.Success, Message(ApiResultMessageType.Information).From<Need>().Type);
    }
}
