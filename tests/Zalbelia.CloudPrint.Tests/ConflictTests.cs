/*
 * Tests the conflict types that check an entity and collect what blocks or qualifies it. A check
 * starts from Return with a value. It then gathers warnings, issues on each field, and fatal
 * errors. SelectMany, ContinueCheck, Select and SelectResult chain further steps, and ToResult or
 * ToResultApi turn the outcome into a result carrying errors or warnings. The helpers build one
 * conflict of each kind around the string "order", so each assertion shows how two kinds combine
 * and which messages survive.
 */
using Zalbelia.DataStructure;
using Zalbelia.Utils.Global;

namespace Zalbelia.CloudPrint.Tests;

public class ConflictTests
{
    private record Need(string Type, string ShowText) : IAction
    {
        /// <summary>
        /// The error message puts the checked field in front of ShowText.
        /// </summary>
        public BaseMessage ToBaseError(string field) => new(Type, $"{field} {ShowText}");
    }

    private static readonly Need NameRequired = new("Required", "needs a name");

    private static IEntityConflict<string, string, Need> Order(string value) => ConflictExt.Return<string, Need>(value);

    private static IEntityConflict<string, string, Need> Warned(string type) =>
        ConflictExt.Warning<string, Need>("order", [new BaseMessage(type)]);

    /// <summary>
    /// A suggested action leaves the check partly successful, with an issue on the given field.
    /// </summary>
    private static IEntityConflict<string, string, Need> Partial(string field) =>
        Order("order").Check(new CheckValueInfo(field), _ => new SuggestAction<Need, string>(NameRequired, "Ann"));

    /// <summary>
    /// A required action leaves an issue that blocks success.
    /// </summary>
    private static IEntityConflict<string, string, Need> Required(string field) =>
        Order("order").Check(new CheckValueInfo(field), _ => new ActionRequired<Need>(NameRequired));

    /// <summary>
    /// Errors Gone and warnings Late.
    /// </summary>
    private static IEntityConflict<string, string, Need> Fatal() =>
        ConflictExt.Fatal<string, string, Need>("order", [new BaseMessage("Gone")], [new BaseMessage("Late")]);

    private static string[] Types(IEnumerable<BaseMessage> messages) => messages.Select(m => m.Type).ToArray();

    [Fact]
    public async Task SelectManyAndContinueCheckCarryWarningsAndIssuesForward()
    {
        var warnings = Assert.IsAssignableFrom<IResultWarning<string>>(Warned("First").SelectMany(_ => Warned("Second")).ToResult());
        // Warnings from both steps are kept, in order.
        Assert.Equal(["First", "Second"], Types(warnings.Warnings));
        var fatal = Assert.IsAssignableFrom<IEntityConflictFatal<string, string, Need>>(Warned("First").SelectMany(_ => Fatal()));
        Assert.Equal(["Gone"], Types(fatal.Errors));
        // Earlier warnings come before the fatal step's own.
        Assert.Equal(["First", "Late"], Types(fatal.Warnings));
        var merged = Assert.IsAssignableFrom<IEntityConflictIssue<string, string, Need>>(Partial("name").SelectMany(_ => Required("size")));
        Assert.Equal(EntityConflictType.Issue, merged.Type);
        Assert.Equal(["name", "size"], merged.Issues.Keys.Order());
        // A step that adds no issue still carries the issue on name forward.
        foreach (var next in new[] { Order("next"), Warned("Noted") })
            Assert.Equal(["name"], ((IEntityConflictIssue<string, string, Need>)Partial("name").SelectMany(_ => next)).Issues.Keys);
        // The binder throws if it is called, so these prove SelectMany skips it once the check is
        // fatal or has a blocking issue.
        Assert.Equal(EntityConflictType.Fatal, Fatal().SelectMany<string, string, string, Need>(_ => throw new InvalidOperationException()).Type);
        Assert.Equal(EntityConflictType.Issue, Required("name").SelectMany<string, int, string, Need>(_ => throw new InvalidOperationException()).Type);
        // The async overload passes the checked value and the result value, both "order" here, and
        // keeps the warning First.
        var bound = await Warned("First").SelectMany((checkedValue, result) =>
            Task.FromResult(ConflictExt.Return<string, string, Need>($"{checkedValue}/{result}", checkedValue)));
        Assert.Equal("order/order", bound.ToResult().Unwrap());
        Assert.Equal(["First"], Types(((IResultWarning<string>)bound.ToResult()).Warnings));

        // Unlike SelectMany, ContinueCheck still runs its step after a blocking issue and adds
        // that step's warnings and issues.
        var issue = Assert.IsAssignableFrom<IEntityConflictIssue<string, string, Need>>(Required("name").ContinueCheck(_ => Warned("Noted")));
        Assert.Equal(EntityConflictType.Issue, issue.Type);
        Assert.Equal(["Noted"], Types(issue.Warnings));
        var both = Assert.IsAssignableFrom<IEntityConflictIssue<string, string, Need>>(Required("name").ContinueCheck(_ => Partial("size")));
        Assert.Equal(["name", "size"], both.Issues.Keys.Order());
        // A fatal step overrides a partial success.
        Assert.Equal(EntityConflictType.Fatal, Partial("name").ContinueCheck(_ => Fatal()).Type);
        Assert.Equal(["First"], Types(((IResultWarning<string>)Warned("First").ContinueCheck(_ => Order("order")).ToResult()).Warnings));
        // An async step that succeeds does not lift a fatal check.
        Assert.Equal(EntityConflictType.Fatal, (await Fatal().ContinueCheck(_ => Task.FromResult(Order("x")))).Type);
    }

    [Fact]
    public async Task SelectMapsValuesOnlyWhileTheCheckCanStillSucceed()
    {
        // The value is mapped while the issue is only partial: "order".Length gives 5, and the
        // issue on name stays.
        var partial = Partial("name").Select(order => order.Length);
        Assert.Equal((EntityConflictType.IssuePartialSuccess, 5), (partial.Type, partial.ToResult().Unwrap()));
        Assert.Equal(["name"], ((IEntityConflictIssue<int, string, Need>)partial).Issues.Keys);
        Assert.Equal(["First"], Types(((IResultWarning<int>)Warned("First").Select(order => order.Length).ToResult()).Warnings));
        // A blocking issue gives an error result instead of a value.
        Assert.IsAssignableFrom<IResultError<int>>(Required("name").Select(order => order.Length).ToResult());
        Assert.Equal(["Gone"], Types(((IResultError<int>)(await Fatal().Select(order => Task.FromResult(order.Length))).ToResult()).Errors));
        Assert.Equal("order!", (await Task.FromResult(Order("order")).Select(order => Task.FromResult(order + "!"))).ToResult().Unwrap());
        // Check on a Task of a conflict awaits it and then applies the async check.
        var suggested = await Task.FromResult(Order("order")).Check(new CheckValueInfo("name"), _ => Task.FromResult<IConflict<Need>>(
            new SuggestAction<Need, string>(NameRequired, "Ann")));
        Assert.Equal((EntityConflictType.IssuePartialSuccess, "order"), (suggested.Type, suggested.ToResult().Unwrap()));
        // ToPartialSuccess turns a blocking issue into a partial success that holds the given
        // value.
        Assert.Equal(EntityConflictType.IssuePartialSuccess, Required("name").ToPartialSuccess("kept").Type);
    }

    [Fact]
    public void ActionRequiredMakesTheCheckFatalWithOneErrorPerField()
    {
        var checkedOrder = Order("order")
            .Check(new CheckValueInfo("name"), _ => new ActionRequired<Need>(NameRequired))
            .Check(new CheckValueInfo("name"), _ => new ActionRequired<Need>(NameRequired))
            .Check(new CheckValueInfo("size"), _ => new Success<Need>());

        var issue = Assert.IsAssignableFrom<IEntityConflictIssue<string, string, Need>>(checkedOrder);
        // The success on size adds no issue entry.
        Assert.Equal(["name"], issue.Issues.Keys);
        Assert.Equal(2, issue.Issues["name"].ActionRequired.Count);
        var result = Assert.IsAssignableFrom<IResultError<string>>(checkedOrder.ToResult());
        // Two actions on one field still make a single error, built by ToBaseError with the field
        // name.
        Assert.Equal(new BaseMessage("Required", "name needs a name"), Assert.Single(result.Errors));
        var api = Assert.IsAssignableFrom<IResultError<string>>(checkedOrder.ToResultApi());
        // The API form uses ShowText as the type and joins the field and the text with a colon.
        Assert.Equal(new BaseMessage("needs a name", "name: needs a name"), Assert.Single(api.Errors));
    }

    [Fact]
    public void WarningsKeepTheResultUntilAFatalConflict()
    {
        // The second argument of CheckValueInfo becomes the issue's ShowName.
        var warned = Order("order").Check(new CheckValueInfo("name", "Name"),
            _ => new Warning<Need>(NameRequired, [new BaseMessage("Short")]));

        Assert.Equal(EntityConflictType.IssuePartialSuccess, warned.Type);
        Assert.Equal("order", warned.ToResult().Unwrap());
        Assert.Equal("Name", ((IEntityConflictIssue<string, string, Need>)warned).Issues["name"].ShowName);

        var failed = warned.Check(new CheckValueInfo("size"), _ => new ConflictFatal<Need>([new BaseMessage("TooBig")]));
        // A ConflictFatal inside a check marks only that field as fatal. The whole check becomes
        // an Issue rather than Fatal, and its result is an error.
        Assert.Equal(EntityConflictType.Issue, failed.Type);
        Assert.True(((IEntityConflictIssue<string, string, Need>)failed).IsFatal("size"));
        Assert.IsAssignableFrom<IResultError<string>>(failed.ToResult());
    }

    [Fact]
    public void SelectResultCarriesWarningsAndErrorsOfTheResult()
    {
        // "order".Length is 5, kept together with the warning Rounded.
        var warned = Order("order").SelectResult(v => Result.Warning(v.Length, [new BaseMessage("Rounded")]));
        var warning = Assert.IsAssignableFrom<IResultWarning<int>>(warned.ToResult());
        Assert.Equal(5, warning.Value);
        Assert.Equal("Rounded", warning.Warnings.Single().Type);

        var failed = warned.SelectResult(_ => Result.Fatal<int>([new BaseMessage("Gone")], [new BaseMessage("Late")]));
        var error = Assert.IsAssignableFrom<IResultError<int>>(failed.ToResult());
        Assert.Equal(["Gone"], error.Errors.Select(e => e.Type));
        // The earlier warning Rounded comes before the fatal result's Late.
        Assert.Equal(["Rounded", "Late"], error.Warnings.Select(e => e.Type));
    }

    [Fact]
    public void ConflictIssuesCombineAndApiMessagesBecomeConflicts()
    {
        var first = new ConflictIssues<Need>("First", new(), [], [], [], []);
        var combined = first.Combine(new ConflictIssues<Need>("Second", new(), [new ActionRequired<Need>(NameRequired)], [], [], []))
            .Add(new ConflictFatal<Need>([new BaseMessage("Bad")]));
        // Combine keeps the first ShowName and takes the second's required action. first stays
        // non-fatal, so neither Combine nor Add changed it.
        Assert.Equal("First", combined.ShowName);
        Assert.Single(combined.ActionRequired);
        Assert.True(combined.IsFatal);
        Assert.False(first.IsFatal);

        ApiResultMessage Message(ApiResultMessageType type) =>
            new() { Type = type, Token = "Token", Message = "text", TokenData = new() { ["id"] = "7" } };
        // An Error message becomes a ConflictFatal whose message keeps the token, the text and the
        // token data.
        var error = Assert.IsType<ConflictFatal<Need>>(Message(ApiResultMessageType.Error).From<Need>());
        Assert.Equal(new BaseMessage("Token", "text", new() { ["id"] = "7" }), error.Errors.Single());
        // ErrorOccurred becomes only a warning, and Information becomes a success.
        var occurred = Assert.IsType<Warning<Need>>(Message(ApiResultMessageType.ErrorOccurred).From<Need>());
        Assert.Equal(new BaseMessage("Token", "text", new() { ["id"] = "7" }), occurred.Messages.Single());
        Assert.Equal(ConflictType.Success, Message(ApiResultMessageType.Information).From<Need>().Type);
    }
}
