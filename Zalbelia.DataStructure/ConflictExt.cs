using Zalbelia.Utils.Global;
using Zalbelia.Utils;

namespace Zalbelia.DataStructure;

/// <summary>
/// Operations come in layers: a synchronous core, an async core that awaits the user function, and
/// overloads on Task receivers that await the receiver and delegate to a core, wrapping synchronous
/// functions with Task.FromResult. ContinueCheck and Check are declared only where the result and
/// the checked value share one type parameter.
/// </summary>
public static class ConflictExt
{
    /// <summary>
    /// Synchronous bind: the next step receives only CheckedValue, not the current Result. Its
    /// returned conflict becomes the base of the answer, with the earlier state's messages merged
    /// in.
    /// </summary>
    public static IEntityConflict<TR, TCheckingType, TAction> SelectMany<T, TR, TCheckingType, TAction>(
        this IEntityConflict<T, TCheckingType, TAction> @this,
        Func<TCheckingType, IEntityConflict<TR, TCheckingType, TAction>> bind
    )
        where TAction : IAction
    {
        // Fatal and Issue carry no usable result, so bind is skipped and the state is retyped to
        // TR through To; an unknown Type value throws UnknownTypeException.
        return @this.Type switch
        {
            EntityConflictType.Success => BindSuccess(),
            EntityConflictType.Warning => BindWarning(),
            EntityConflictType.Fatal => ((IEntityConflictFatal<T, TCheckingType, TAction>)@this).To<TR>(),
            EntityConflictType.Issue => ((IEntityConflictIssueFatal<T, TCheckingType, TAction>)@this).To<TR>(),
            EntityConflictType.IssuePartialSuccess => BindIssuePartial(),
            _ => throw new UnknownTypeException($"Unknown type of {@this.Type}")
        };

        // A partial success already holds issues that must survive the next step: bind runs on its
        // checked value, and BindHandleCombineIssuePartial merges the earlier warnings and issues
        // into the bound outcome.
        IEntityConflict<TR, TCheckingType, TAction> BindIssuePartial()
        {
            var issue = (IEntityConflictPartialSuccess<T, TCheckingType, TAction>)@this;
            var result = bind(issue.CheckedValue);

            return BindHandleCombineIssuePartial(@this, result, issue);
        }

        // A plain success has nothing to carry forward, so the bound conflict is returned
        // untouched, whatever its state.
        IEntityConflict<TR, TCheckingType, TAction> BindSuccess()
        {
            var success = (IEntityConflictSuccess<T, TCheckingType, TAction>)@this;
            return bind(success.CheckedValue);
        }

        // The current warnings are kept by merging through BindHandleCombineWarning; for example,
        // a Warning holding W1 followed by a bound Success yields a Warning holding W1.
        IEntityConflict<TR, TCheckingType, TAction> BindWarning()
        {
            var oldWarning = (IEntityConflictWarning<T, TCheckingType, TAction>)@this;
            var result = bind(oldWarning.CheckedValue);
            return BindHandleCombineWarning(@this, result, oldWarning);
        }
    }

    /// <summary>
    /// Async bind that also passes the current Result, so the next step can use the value produced
    /// so far. Dispatch and merging match the synchronous overload, and bind is awaited only for
    /// Success, Warning and IssuePartialSuccess.
    /// </summary>
    public static async Task<IEntityConflict<TR, TCheckingType, TAction>> SelectMany<T, TR, TCheckingType, TAction>(
        this IEntityConflict<T, TCheckingType, TAction> @this,
        Func<TCheckingType, T, Task<IEntityConflict<TR, TCheckingType, TAction>>> bind
    )
        where TAction : IAction
    {
        return @this.Type switch
        {
            EntityConflictType.Success => await BindSuccess(),
            EntityConflictType.Warning => await BindWarning(),
            EntityConflictType.Fatal => ((IEntityConflictFatal<T, TCheckingType, TAction>)@this).To<TR>(),
            EntityConflictType.Issue => ((IEntityConflictIssueFatal<T, TCheckingType, TAction>)@this).To<TR>(),
            EntityConflictType.IssuePartialSuccess => await BindIssuePartial(),
            _ => throw new UnknownTypeException($"Unknown type of {@this.Type}")
        };

        async Task<IEntityConflict<TR, TCheckingType, TAction>> BindIssuePartial()
        {
            var issue = (IEntityConflictPartialSuccess<T, TCheckingType, TAction>)@this;
            var result = await bind(issue.CheckedValue, issue.Result);

            return BindHandleCombineIssuePartial(@this, result, issue);
        }

        async Task<IEntityConflict<TR, TCheckingType, TAction>> BindSuccess()
        {
            var success = (IEntityConflictSuccess<T, TCheckingType, TAction>)@this;
            return await bind(success.CheckedValue, success.Result);
        }

        async Task<IEntityConflict<TR, TCheckingType, TAction>> BindWarning()
        {
            var oldWarning = (IEntityConflictWarning<T, TCheckingType, TAction>)@this;
            var result = await bind(oldWarning.CheckedValue, oldWarning.Result);
            return BindHandleCombineWarning(@this, result, oldWarning);
        }
    }

    /// <summary>
    /// Awaits the pending conflict first and then the bind on it, so a fault in the first task
    /// surfaces here before bind is ever called.
    /// </summary>
    public static async Task<IEntityConflict<TR, TCheckingType, TAction>> SelectMany<T, TR, TCheckingType, TAction>(
        this Task<IEntityConflict<T, TCheckingType, TAction>> thisT,
        Func<TCheckingType, T, Task<IEntityConflict<TR, TCheckingType, TAction>>> bind
    )
        where TAction : IAction
    {
        return await (await thisT).SelectMany(bind);
    }

    /// <summary>
    /// Lifts a synchronous bind into the async path with Task.FromResult so the dispatch exists
    /// once; bind still runs synchronously once the receiver has completed.
    /// </summary>
    public static Task<IEntityConflict<TR, TCheckingType, TAction>> SelectMany<T, TR, TCheckingType, TAction>(
        this Task<IEntityConflict<T, TCheckingType, TAction>> thisT,
        Func<TCheckingType, T, IEntityConflict<TR, TCheckingType, TAction>> bind
    )
        where TAction : IAction
    {
        return thisT.SelectMany((c, r) => Task.FromResult(bind(c, r)));
    }

    // ReSharper disable UnusedParameter.Local
    private static IEntityConflict<TR, TCheckingType, TAction> BindHandleCombineWarning<T, TR, TCheckingType, TAction>(
        IEntityConflict<T, TCheckingType, TAction> @this,
        IEntityConflict<TR, TCheckingType, TAction> result,
        IEntityConflictWarning<T, TCheckingType, TAction> oldWarning
    )
        where TAction : IAction
    {
        // ReSharper restore UnusedParameter.Local
        return result.Type switch
        {
            EntityConflictType.Success => BindWarningSuccess((EntityConflictSuccess<TR, TCheckingType, TAction>)result),
            EntityConflictType.Warning => BindWarningWarning((EntityConflictWarning<TR, TCheckingType, TAction>)result),
            EntityConflictType.Issue => BindWarningIssue((IEntityConflictIssueFatal<TR, TCheckingType, TAction>)result),
            EntityConflictType.IssuePartialSuccess => BindWarningIssuePartial((IEntityConflictPartialSuccess<TR, TCheckingType, TAction>)result),
            EntityConflictType.Fatal => BindWarningFatal((IEntityConflictFatal<TR, TCheckingType, TAction>)result),
            _ => throw new UnknownTypeException($"Unknown type of {@this.Type}")
        };


        // A later Fatal ends the chain but keeps every message: its errors stay, and SafeCombine
        // puts the earlier warnings before its own. CheckedValue is taken from the bound result,
        // not from the earlier warning.
        IEntityConflict<TR, TCheckingType, TAction> BindWarningFatal(IEntityConflictFatal<TR, TCheckingType, TAction>
            entityConflictFatal)
        {
            return new EntityConflictFatal<TR, TCheckingType, TAction>(
                result.CheckedValue,
                entityConflictFatal.Errors,
                oldWarning.Warnings.SafeCombine(entityConflictFatal.Warnings)
            );
        }

        // The bound partial success is returned as the same object after AddRange appends the
        // earlier warnings to its Warnings, so they come after its own: new [W2] plus old [W1]
        // gives [W2, W1].
        IEntityConflict<TR, TCheckingType, TAction> BindWarningIssuePartial(
            IEntityConflictPartialSuccess<TR, TCheckingType, TAction> entityConflictPartialSuccess
        )
        {
            entityConflictPartialSuccess.Warnings.AddRange(oldWarning.Warnings);
            return entityConflictPartialSuccess;
        }

        // Same append as for a partial success; the Issue object returned by bind is the one
        // handed back, so the state becomes Issue.
        IEntityConflict<TR, TCheckingType, TAction> BindWarningIssue(IEntityConflictIssueFatal<TR, TCheckingType, TAction>
            entityConflictIssueFatal)
        {
            entityConflictIssueFatal.Warnings.AddRange(oldWarning.Warnings);
            return entityConflictIssueFatal;
        }

        // Two warning states merge into a new Warning with the bound Result, and the old warnings
        // come first: [W1] then [W2] gives [W1, W2].
        IEntityConflict<TR, TCheckingType, TAction>
            BindWarningWarning(EntityConflictWarning<TR, TCheckingType, TAction> warning)
        {
            return new EntityConflictWarning<TR, TCheckingType, TAction>(
                result.CheckedValue,
                warning.Result,
                oldWarning.Warnings.SafeCombine(warning.Warnings)
            );
        }

        // A success after a warning is downgraded to Warning so the earlier warnings are not lost;
        // the bound success contributes only its Result and CheckedValue.
        IEntityConflict<TR, TCheckingType, TAction>
            BindWarningSuccess(EntityConflictSuccess<TR, TCheckingType, TAction> entityConflictSuccess)
        {
            return new EntityConflictWarning<TR, TCheckingType, TAction>(
                result.CheckedValue,
                entityConflictSuccess.Result,
                oldWarning.Warnings
            );
        }
    }

    // ReSharper disable UnusedParameter.Local
    private static IEntityConflict<TR, TCheckingType, TAction> BindHandleCombineIssuePartial<T, TR, TCheckingType, TAction>(
        IEntityConflict<T, TCheckingType, TAction> @this,
        IEntityConflict<TR, TCheckingType, TAction> result,
        IEntityConflictPartialSuccess<T, TCheckingType, TAction> oldIssue
    )
        where TAction : IAction
    {
        // ReSharper restore UnusedParameter.Local
        return result.Type switch
        {
            EntityConflictType.Success => new EntityConflictIssuePartialSuccess<TR, TCheckingType, TAction>(
                ((EntityConflictSuccess<TR, TCheckingType, TAction>)result).Result,
                result.CheckedValue,
                oldIssue.Warnings,
                oldIssue.Issues
            ),
            EntityConflictType.Warning => BindIssuePartialWarning((EntityConflictWarning<TR, TCheckingType, TAction>)result),
            EntityConflictType.Issue => BindIssuePartialIssue((IEntityConflictIssue<TR, TCheckingType, TAction>)result),
            EntityConflictType.IssuePartialSuccess => BindIssuePartialPartial((IEntityConflictPartialSuccess<TR, TCheckingType, TAction>)result),
            EntityConflictType.Fatal => BindIssuePartialFatal((IEntityConflictFatal<TR, TCheckingType, TAction>)result),
            _ => throw new UnknownTypeException($"Unknown type of {@this.Type}")
        };

        // A later Fatal keeps its errors and merges the warnings old first, but the earlier
        // partial success's Issues are not passed to the new Fatal, so they are absent from the
        // answer.
        IEntityConflict<TR, TCheckingType, TAction> BindIssuePartialFatal(
            IEntityConflictFatal<TR, TCheckingType, TAction> entityConflictFatal
        )
        {
            return new EntityConflictFatal<TR, TCheckingType, TAction>(
                result.CheckedValue,
                entityConflictFatal.Errors,
                oldIssue.Warnings.SafeCombine(entityConflictFatal.Warnings)
            );
        }

        // Both sides hold issues: Combine is called on the bound partial success with the earlier
        // one, and the bound object itself is returned, not any value Combine gives back.
        IEntityConflict<TR, TCheckingType, TAction> BindIssuePartialPartial(
            IEntityConflictPartialSuccess<TR, TCheckingType, TAction> success
        )
        {
            success.Combine(oldIssue);
            return success;
        }

        // The bound Issue receives the earlier partial success through Combine and is returned
        // itself, so the state becomes Issue while the earlier issues are handed over.
        IEntityConflict<TR, TCheckingType, TAction> BindIssuePartialIssue(
            IEntityConflictIssue<TR, TCheckingType, TAction> issue
        )
        {
            issue.Combine(oldIssue);
            return issue;
        }

        // A warning after a partial success stays partial. The bound Result is kept, the warnings
        // are merged old first into a list built with ToList, and the earlier issues carry over,
        // just as the Success branch keeps them.
        IEntityConflict<TR, TCheckingType, TAction> BindIssuePartialWarning(
            IEntityConflictWarning<TR, TCheckingType, TAction> entityConflictWarning
        )
        {
            return new EntityConflictIssuePartialSuccess<TR, TCheckingType, TAction>(
                entityConflictWarning.Result,
                result.CheckedValue,
                oldIssue.Warnings.SafeCombine(entityConflictWarning.Warnings).ToList(),
                oldIssue.Issues
            );
        }
    }

    /// <summary>
    /// Continues checking the same value type. Unlike SelectMany, it keeps running bind on Issue
    /// and IssuePartialSuccess so one pass can collect every problem, and it stops only on Fatal,
    /// which is returned as is.
    /// </summary>
    extension<TCheckingType, TAction>(IEntityConflict<TCheckingType, TCheckingType, TAction> @this) where TAction : IAction
    {
        public async Task<IEntityConflict<TCheckingType, TCheckingType, TAction>> ContinueCheck(
            Func<TCheckingType, Task<IEntityConflict<TCheckingType, TCheckingType, TAction>>> bind
        )
        {
            return @this.Type switch
            {
                EntityConflictType.Success => await BindSuccess(),
                EntityConflictType.Warning => await BindWarning(),
                EntityConflictType.Fatal => @this,
                EntityConflictType.Issue => await BindIssue(),
                EntityConflictType.IssuePartialSuccess => await BindIssue(),
                _ => throw new UnknownTypeException($"Unknown type of {@this.Type}")
            };


            // Both issue states are read through IEntityConflictIssue, so the partial kind takes
            // the same path; HandleContinueIssue decides how the new outcome folds into the
            // existing issues.
            async Task<IEntityConflict<TCheckingType, TCheckingType, TAction>> BindIssue()
            {
                var oldIssue = (IEntityConflictIssue<TCheckingType, TCheckingType, TAction>)@this;
                var result = await bind(oldIssue.CheckedValue);

                return HandleContinueIssue(@this, result, oldIssue);
            }

            async Task<IEntityConflict<TCheckingType, TCheckingType, TAction>> BindSuccess()
            {
                var success = (EntityConflictSuccess<TCheckingType, TCheckingType, TAction>)@this;
                return await bind(success.CheckedValue);
            }

            // The earlier warnings are kept by CombineWarningEntityChecks; a bound Success alone
            // would otherwise drop them.
            async Task<IEntityConflict<TCheckingType, TCheckingType, TAction>> BindWarning()
            {
                var oldWarning = (EntityConflictWarning<TCheckingType, TCheckingType, TAction>)@this;
                var result = await bind(oldWarning.CheckedValue);
                return CombineWarningEntityChecks(@this, result, oldWarning);
            }
        }
    }

    extension<TCheckingType, TAction>(Task<IEntityConflict<TCheckingType, TCheckingType, TAction>> thisT)
        where TAction : IAction
    {
        // Awaits the receiver and then the async ContinueCheck, so bind starts only after the
        // earlier check has finished.
        public async Task<IEntityConflict<TCheckingType, TCheckingType, TAction>> ContinueCheck(
            Func<TCheckingType, Task<IEntityConflict<TCheckingType, TCheckingType, TAction>>> bind)
        {
            return await (await thisT).ContinueCheck(bind);
        }
    }

    extension<TCheckingType, TAction>(IEntityConflict<TCheckingType, TCheckingType, TAction> @this) where TAction : IAction
    {
        // Synchronous counterpart with identical dispatch: Fatal returns unchanged, and both issue
        // states go through HandleContinueIssue.
        public IEntityConflict<TCheckingType, TCheckingType, TAction> ContinueCheck(
            Func<TCheckingType, IEntityConflict<TCheckingType, TCheckingType, TAction>> bind
        )
        {
            return @this.Type switch
            {
                EntityConflictType.Success => BindSuccess(),
                EntityConflictType.Warning => BindWarning(),
                EntityConflictType.Fatal => @this,
                EntityConflictType.Issue => BindIssue(),
                EntityConflictType.IssuePartialSuccess => BindIssue(),
                _ => throw new UnknownTypeException($"Unknown type of {@this.Type}")
            };


            IEntityConflict<TCheckingType, TCheckingType, TAction> BindIssue()
            {
                var oldIssue = (IEntityConflictIssue<TCheckingType, TCheckingType, TAction>)@this;
                var result = bind(oldIssue.CheckedValue);

                return HandleContinueIssue(@this, result, oldIssue);
            }

            IEntityConflict<TCheckingType, TCheckingType, TAction> BindSuccess()
            {
                var success = (EntityConflictSuccess<TCheckingType, TCheckingType, TAction>)@this;
                return bind(success.CheckedValue);
            }

            IEntityConflict<TCheckingType, TCheckingType, TAction> BindWarning()
            {
                var oldWarning = (EntityConflictWarning<TCheckingType, TCheckingType, TAction>)@this;
                var result = bind(oldWarning.CheckedValue);
                return CombineWarningEntityChecks(@this, result, oldWarning);
            }
        }
    }

    // ReSharper disable UnusedParameter.Local
    private static IEntityConflict<TCheckingType, TCheckingType, TAction> HandleContinueIssue<TCheckingType, TAction>(
        // ReSharper restore UnusedParameter.Local
        IEntityConflict<TCheckingType, TCheckingType, TAction> @this,
        IEntityConflict<TCheckingType, TCheckingType, TAction> result,
        IEntityConflictIssue<TCheckingType, TCheckingType, TAction> oldIssue
    )
        where TAction : IAction
    {
        // Folds a follow-up check into an existing issue state. Success adds nothing, so the old
        // issue is returned and the bound conflict is dropped; Fatal replaces the state entirely,
        // leaving the earlier issues out; both issue outcomes are combined.
        return result.Type switch
        {
            EntityConflictType.Success => oldIssue,
            EntityConflictType.Warning => BindWarning((EntityConflictWarning<TCheckingType, TCheckingType, TAction>)result),
            EntityConflictType.Fatal => result,
            EntityConflictType.Issue => BindIssue((IEntityConflictIssue<TCheckingType, TCheckingType, TAction>)result),
            EntityConflictType.IssuePartialSuccess => BindIssue((IEntityConflictIssue<TCheckingType, TCheckingType, TAction>)result),
            _ => throw new UnknownTypeException($"Unknown type of {@this.Type}")
        };

        // New warnings are appended to the old issue's Warnings and the old object is returned, so
        // the state keeps its Type: an Issue stays Issue and a partial success stays partial.
        IEntityConflict<TCheckingType, TCheckingType, TAction> BindWarning(
            EntityConflictWarning<TCheckingType, TCheckingType, TAction> entityConflictWarning
        )
        {
            oldIssue.Warnings.AddRange(entityConflictWarning.Warnings);
            return oldIssue;
        }

        // Here Combine's return value is the answer, whereas BindIssuePartialPartial returns the
        // object Combine was called on.
        IEntityConflict<TCheckingType, TCheckingType, TAction> BindIssue(IEntityConflictIssue<TCheckingType, TCheckingType, TAction> issueToCombine)
        {
            return oldIssue.Combine(issueToCombine);
        }
    }

    // ReSharper disable UnusedParameter.Local
    private static IEntityConflict<TCheckingType, TCheckingType, TAction> CombineWarningEntityChecks<TCheckingType, TAction>(
        // ReSharper restore UnusedParameter.Local
        IEntityConflict<TCheckingType, TCheckingType, TAction> @this,
        IEntityConflict<TCheckingType, TCheckingType, TAction> result,
        EntityConflictWarning<TCheckingType, TCheckingType, TAction> oldWarning
    )
        where TAction : IAction
    {
        // Folds a follow-up check into an earlier Warning state. A Success adds nothing, so the
        // old warning is returned and the bound value is not used; every other branch keeps the
        // old warnings next to the new outcome.
        return result.Type switch
        {
            EntityConflictType.Success => oldWarning,
            EntityConflictType.Warning => BindWarning((EntityConflictWarning<TCheckingType, TCheckingType, TAction>)result),
            EntityConflictType.Issue => BindIssue((IEntityConflictIssue<TCheckingType, TCheckingType, TAction>)result),
            EntityConflictType.IssuePartialSuccess => BindIssue((IEntityConflictIssue<TCheckingType, TCheckingType, TAction>)result),
            EntityConflictType.Fatal => BindFatal((IEntityConflictFatal<TCheckingType, TCheckingType, TAction>)result),
            _ => throw new UnknownTypeException($"Unknown type of {@this.Type}")
        };

        // Fatal keeps its own errors; its warnings become the old ones followed by its own,
        // through SafeCombine.
        IEntityConflict<TCheckingType, TCheckingType, TAction>
            BindFatal(IEntityConflictFatal<TCheckingType, TCheckingType, TAction> entityConflictFatal)
        {
            return new EntityConflictFatal<TCheckingType, TCheckingType, TAction>(
                result.CheckedValue,
                entityConflictFatal.Errors,
                oldWarning.Warnings.SafeCombine(entityConflictFatal.Warnings)
            );
        }

        // Old warnings are appended to the bound issue's Warnings and that object is returned, so
        // an Issue or partial success outranks the earlier Warning; the new warnings come first in
        // the list.
        IEntityConflict<TCheckingType, TCheckingType, TAction>
            BindIssue(IEntityConflictIssue<TCheckingType, TCheckingType, TAction> issue)
        {
            issue.Warnings.AddRange(oldWarning.Warnings);
            return issue;
        }

        // Two warning states merge into a new Warning carrying the bound Result, with the old
        // warnings listed before the new ones.
        IEntityConflict<TCheckingType, TCheckingType, TAction> BindWarning(
            EntityConflictWarning<TCheckingType, TCheckingType, TAction> entityConflictWarning
        )
        {
            return new EntityConflictWarning<TCheckingType, TCheckingType, TAction>(
                result.CheckedValue,
                entityConflictWarning.Result,
                oldWarning.Warnings.SafeCombine(entityConflictWarning.Warnings)
            );
        }
    }

    extension<TCheckingType, TAction>(IEntityConflict<TCheckingType, TCheckingType, TAction> @this)
        where TAction : IAction
    {
        // Runs one field rule against the checked value and records its IConflict under
        // fieldIdentifier. Success and Warning go through RunWhenSuccess, Fatal skips the rule,
        // and both issue states still run it, so later fields are checked after an earlier one
        // failed.
        public IEntityConflict<TCheckingType, TCheckingType, TAction> Check(
            CheckValueInfo fieldIdentifier,
            Func<TCheckingType, IConflict<TAction>> func
        )
        {
            // Warning is cast to IEntityConflictSuccess, so a warning state takes the success
            // path, and CreateConflictIssueFatal later recognises it to keep its warnings. Unknown
            // types throw ArgumentException here, not UnknownTypeException as in SelectMany.
            return @this.Type switch
            {
                EntityConflictType.Success => RunWhenSuccess((IEntityConflictSuccess<TCheckingType, TCheckingType, TAction>)@this, fieldIdentifier, func),
                EntityConflictType.Warning => RunWhenSuccess((IEntityConflictSuccess<TCheckingType, TCheckingType, TAction>)@this, fieldIdentifier, func),
                EntityConflictType.Fatal => @this,
                EntityConflictType.IssuePartialSuccess => Result(),
                EntityConflictType.Issue => Issue(),
                _ => throw new ArgumentException($"Unknown type of {@this.Type}", nameof(@this))
            };


            // An Issue already blocks the entity, so every outcome, including Success, is added to
            // it and the same object is returned.
            IEntityConflict<TCheckingType, TCheckingType, TAction> Issue()
            {
                var issue = (IEntityConflictIssue<TCheckingType, TCheckingType, TAction>)@this;
                var result = func.Invoke(@this.CheckedValue);
                issue.Add(fieldIdentifier, result);
                return @this;
            }

            // A partial success can still fail. If IsIssue reports a blocking outcome, a new Issue
            // is built from the current checked value, warnings and issues, the partial Result is
            // dropped, and the field outcome is added there. Otherwise the outcome is added to the
            // existing partial success, which is returned.
            IEntityConflict<TCheckingType, TCheckingType, TAction> Result()
            {
                var issue = (IEntityConflictIssue<TCheckingType, TCheckingType, TAction>)@this;
                var result = func.Invoke(@this.CheckedValue);

                // For example, a Warning or Suggestion outcome keeps the state
                // IssuePartialSuccess, while a Fatal or ActionRequired outcome turns it into
                // Issue.
                if (result.IsIssue())
                {
                    var issueResult = new EntityConflictIssue<TCheckingType, TCheckingType, TAction>(
                        issue.CheckedValue,
                        issue.Warnings,
                        issue.Issues
                    );
                    issueResult.Add(fieldIdentifier, result);
                    return issueResult;
                }

                issue.Add(fieldIdentifier, result);
                return @this;
            }
        }

        // Async twin of the synchronous Check: the rule is awaited once per call, and the branch
        // logic matches it case for case.
        public async Task<IEntityConflict<TCheckingType, TCheckingType, TAction>> Check(
            CheckValueInfo fieldIdentifier,
            Func<TCheckingType, Task<IConflict<TAction>>> func
        )
        {
            switch (@this.Type)
            {
                case EntityConflictType.Success:
                case EntityConflictType.Warning:
                    return await RunWhenSuccess((IEntityConflictSuccess<TCheckingType, TCheckingType, TAction>)@this, fieldIdentifier, func);
                case EntityConflictType.Fatal:
                    return @this;
                case EntityConflictType.IssuePartialSuccess:
                {
                    // Same fall from partial success to Issue as in the synchronous Result helper,
                    // decided by IsIssue on the awaited outcome.
                    var issue = (IEntityConflictIssue<TCheckingType, TCheckingType, TAction>)@this;
                    var result = await func.Invoke(@this.CheckedValue);

                    if (result.IsIssue())
                    {
                        var issueResult = new EntityConflictIssue<TCheckingType, TCheckingType, TAction>(
                            issue.CheckedValue,
                            issue.Warnings,
                            issue.Issues
                        );
                        issueResult.Add(fieldIdentifier, result);
                        return issueResult;
                    }

                    issue.Add(fieldIdentifier, result);
                    return @this;
                }
                case EntityConflictType.Issue:
                {
                    // An Issue records every outcome and is returned as the same object.
                    var issue = (IEntityConflictIssue<TCheckingType, TCheckingType, TAction>)@this;
                    var result = await func.Invoke(@this.CheckedValue);
                    issue.Add(fieldIdentifier, result);
                    return @this;
                }
                default:
                    throw new ArgumentException($"Unknown type of {@this.Type}", nameof(@this));
            }
        }
    }

    /// <summary>
    /// Decides whether a single conflict blocks the entity. A ConflictIssues of type Issue counts
    /// only when IsFatal is set or it has at least one ActionRequired entry; everything else counts
    /// only when its Type is Fatal or ActionRequired. Warning, Suggestion, Success, and an
    /// Issue-typed object that is not a ConflictIssues all give false.
    /// </summary>
    public static bool IsIssue<T>(this IConflict<T> @this) where T : IAction
    {
        switch (@this.Type)
        {
            case ConflictType.Issue
                when @this is ConflictIssues<T> issue:
                return issue.IsFatal || issue.ActionRequired.Any();
            default:
                return @this.Type == ConflictType.Fatal || @this.Type == ConflictType.ActionRequired;
        }
    }

    extension<TCheckingType, TAction>(Task<IEntityConflict<TCheckingType, TCheckingType, TAction>> thisT)
        where TAction : IAction
    {
        // Awaits the receiver, then runs the async Check on the completed conflict.
        public async Task<IEntityConflict<TCheckingType, TCheckingType, TAction>> Check(
            CheckValueInfo fieldIdentifier,
            Func<TCheckingType, Task<IConflict<TAction>>> func
        )
        {
            return await (await thisT).Check(fieldIdentifier, func);
        }

        // Wraps the synchronous rule with Task.FromResult; the rule runs only after the receiver
        // has completed.
        public async Task<IEntityConflict<TCheckingType, TCheckingType, TAction>> Check(
            CheckValueInfo fieldIdentifier,
            Func<TCheckingType, IConflict<TAction>> func
        )
        {
            return await (await thisT).Check(fieldIdentifier, c => Task.FromResult(func(c)));
        }
    }

    /// <summary>
    /// Starts a chain in which one value is both the checked value and the result; for example,
    /// Return(order) gives a Success whose CheckedValue and Result are both order.
    /// </summary>
    public static IEntityConflict<T, T, TAction> Return<T, TAction>(T value)
        where TAction : IAction
    {
        return new EntityConflictSuccess<T, T, TAction>(value, value);
    }

    /// <summary>
    /// The success constructor takes the checked value first and the result second, the reverse of
    /// this method's parameters, so the arguments appear swapped here; swapping them back would
    /// store the result as the checked value.
    /// </summary>
    public static IEntityConflict<T, TCheckingValue, TAction> Return<T, TCheckingValue, TAction>(
        T value,
        TCheckingValue checkingValue
    )
        where TAction : IAction
    {
        return new EntityConflictSuccess<T, TCheckingValue, TAction>(
            checkingValue,
            value
        );
    }

    /// <summary>
    /// Starts a chain that already carries warnings, using one value as both checked value and
    /// result; the list goes straight to the constructor.
    /// </summary>
    public static IEntityConflict<T, T, TAction> Warning<T, TAction>(
        T value,
        IReadOnlyList<BaseMessage> warnings
    )
        where TAction : IAction
    {
        return new EntityConflictWarning<T, T, TAction>(
            value,
            value,
            warnings
        );
    }

    /// <summary>
    /// Same argument swap as in the two-value Return: the checked value goes first to the
    /// constructor.
    /// </summary>
    public static IEntityConflict<T, TCheckingValue, TAction> Warning<T, TCheckingValue, TAction>(
        T value,
        TCheckingValue checkingValue,
        IReadOnlyList<BaseMessage> warnings
    )
        where TAction : IAction
    {
        return new EntityConflictWarning<T, TCheckingValue, TAction>(
            checkingValue,
            value,
            warnings
        );
    }


    /// <summary>
    /// A fatal start has no result, only the checked value, errors and warnings; T fixes the result
    /// type for any later steps, which Fatal skips anyway.
    /// </summary>
    public static IEntityConflict<T, TCheckingValue, TAction> Fatal<T, TCheckingValue, TAction>(
        TCheckingValue value,
        IReadOnlyList<BaseMessage> errors,
        IReadOnlyList<BaseMessage> warning
    )
        where TAction : IAction
    {
        return new EntityConflictFatal<T, TCheckingValue, TAction>(value, errors, warning);
    }

    /// <summary>
    /// An Issue start holds the checked value and warnings but no issues yet; later Check calls add
    /// them through Add.
    /// </summary>
    public static IEntityConflict<T, TCheckingType, TAction> Issue<T, TCheckingType, TAction>(
        TCheckingType value,
        List<BaseMessage> warnings
    )
        where TAction : IAction
    {
        return new EntityConflictIssue<T, TCheckingType, TAction>(value, warnings);
    }

    /// <summary>
    /// The partial success constructor takes the result first and the checked value second, unlike
    /// the success and warning constructors; the warnings start as an empty list.
    /// </summary>
    public static IEntityConflict<T, TCheckingType, TAction> IssuePartialSuccess<T, TCheckingType, TAction>(
        T value,
        TCheckingType checkingValue
    )
        where TAction : IAction
    {
        return new EntityConflictIssuePartialSuccess<T, TCheckingType, TAction>(value, checkingValue, []);
    }

    extension<T, TCheckingType, TAction>(IEntityConflict<T, TCheckingType, TAction> @this)
        where TAction : IAction
    {
        // Maps the result with a function that can itself succeed, warn or fail, and turns its
        // outcome into a conflict state. Issue and Fatal skip the function and are retyped by To,
        // so func never runs without a result.
        public IEntityConflict<TR, TCheckingType, TAction> SelectResult<TR>(
            Func<T, IResultMonad<TR>> func
        )
        {
            return @this.Type switch
            {
                EntityConflictType.Success => BindSuccess(),
                EntityConflictType.Warning => BindWarning(),
                EntityConflictType.IssuePartialSuccess => BindPartialSuccess(),
                EntityConflictType.Issue => ((IEntityConflictIssueFatal<T, TCheckingType, TAction>)@this).To<TR>(),
                EntityConflictType.Fatal => ((IEntityConflictFatal<T, TCheckingType, TAction>)@this).To<TR>(),
                _ => throw new ArgumentException($"Unknown type of {@this.Type}", nameof(@this))
            };

            // The function sees Result, not CheckedValue; WhenWarning keeps the earlier warnings.
            IEntityConflict<TR, TCheckingType, TAction> BindWarning()
            {
                var warning = (IEntityConflictWarning<T, TCheckingType, TAction>)@this;
                return WhenWarning(func.Invoke(warning.Result), warning);
            }

            // WhenPartialSuccess keeps the earlier issues unless the function reports an error.
            IEntityConflict<TR, TCheckingType, TAction> BindPartialSuccess()
            {
                var partialSuccess = (IEntityConflictPartialSuccess<T, TCheckingType, TAction>)@this;
                return WhenPartialSuccess(func.Invoke(partialSuccess.Result), partialSuccess);
            }

            IEntityConflict<TR, TCheckingType, TAction> BindSuccess()
            {
                var success = (IEntityConflictSuccess<T, TCheckingType, TAction>)@this;
                return WhenSuccess(func.Invoke(success.Result), success);
            }
        }

        // Async twin of SelectResult: the function is awaited only for the three states that carry
        // a result.
        public async Task<IEntityConflict<TR, TCheckingType, TAction>> SelectResult<TR>(
            Func<T, Task<IResultMonad<TR>>> func
        )
        {
            switch (@this.Type)
            {
                case EntityConflictType.Success:
                {
                    var success = (IEntityConflictSuccess<T, TCheckingType, TAction>)@this;
                    return WhenSuccess(await func(success.Result), success);
                }
                case EntityConflictType.Warning:
                {
                    var warning = (IEntityConflictWarning<T, TCheckingType, TAction>)@this;
                    return WhenWarning(await func(warning.Result), warning);
                }
                case EntityConflictType.IssuePartialSuccess:
                {
                    var issue = (IEntityConflictPartialSuccess<T, TCheckingType, TAction>)@this;
                    return WhenPartialSuccess(await func(issue.Result), issue);
                }
                case EntityConflictType.Issue:
                    return ((IEntityConflictIssueFatal<T, TCheckingType, TAction>)@this).To<TR>();
                case EntityConflictType.Fatal:
                    return ((IEntityConflictFatal<T, TCheckingType, TAction>)@this).To<TR>();
                default:
                    throw new ArgumentException($"Unknown type of {@this.Type}", nameof(@this));
            }
        }
    }

    extension<T, TCheckingType, TAction>(Task<IEntityConflict<T, TCheckingType, TAction>> thisT) where TAction : IAction
    {
        // Awaits the receiver, then the async SelectResult.
        public async Task<IEntityConflict<TR, TCheckingType, TAction>> SelectResult<TR>(
            Func<T, Task<IResultMonad<TR>>> func
        )
        {
            return await (await thisT).SelectResult(func);
        }

        // Wraps the synchronous function with Task.FromResult so the async SelectResult does the
        // dispatch.
        public async Task<IEntityConflict<TR, TCheckingType, TAction>> SelectResult<TR>(
            Func<T, IResultMonad<TR>> func
        )
        {
            return await (await thisT).SelectResult(c => Task.FromResult(func(c)));
        }
    }

    /// <summary>
    /// Combines a result outcome with an earlier Warning state. Success keeps the old warnings with
    /// the new value, an error becomes Fatal with the old warnings before the error's own, and a
    /// result warning merges both lists old first. Tests run in the order success, error, warning,
    /// so the first interface the result implements decides; anything else throws.
    /// </summary>
    private static IEntityConflict<TR, TCheckingType, TAction> WhenWarning<T, TCheckingType, TAction, TR>
    (
        IResultMonad<TR> result,
        IEntityConflictWarning<T, TCheckingType, TAction> warning
    )
        where TAction : IAction
    {
        if (result is IResultSuccess<TR> r)
        {
            return new EntityConflictWarning<TR, TCheckingType, TAction>(
                warning.CheckedValue,
                r.Value,
                warning.Warnings
            );
        }

        if (result is IResultError<TR> e)
        {
            return new EntityConflictFatal<TR, TCheckingType, TAction>(
                warning.CheckedValue,
                e.Errors,
                warning.Warnings.SafeCombine(e.Warnings)
            );
        }

        if (result is IResultWarning<TR> w)
        {
            return new EntityConflictWarning<TR, TCheckingType, TAction>(
                warning.CheckedValue,
                w.Value,
                warning.Warnings.SafeCombine(w.Warnings)
            );
        }

        throw new UnknownTypeException($"Unknown type of {result.GetType()}");
    }

    /// <summary>
    /// Same for a partial success: success and warning outcomes stay partial and keep the earlier
    /// Issues, while an error becomes Fatal and the Issues are not passed on. For example, a
    /// partial success with one field issue followed by an IResultError gives a Fatal with no
    /// issues.
    /// </summary>
    private static IEntityConflict<TR, TCheckingType, TAction> WhenPartialSuccess<T, TCheckingType, TAction, TR>(
        IResultMonad<TR> result,
        IEntityConflictPartialSuccess<T, TCheckingType, TAction> partialSuccess
    )
        where TAction : IAction
    {
        if (result is IResultSuccess<TR> r)
        {
            return new EntityConflictIssuePartialSuccess<TR, TCheckingType, TAction>
            (
                r.Value,
                partialSuccess.CheckedValue,
                partialSuccess.Warnings,
                partialSuccess.Issues
            );
        }

        if (result is IResultError<TR> e)
        {
            return new EntityConflictFatal<TR, TCheckingType, TAction>(
                partialSuccess.CheckedValue,
                e.Errors,
                partialSuccess.Warnings.SafeCombine(e.Warnings)
            );
        }

        if (result is IResultWarning<TR> w)
        {
            return new EntityConflictIssuePartialSuccess<TR, TCheckingType, TAction>(
                w.Value,
                partialSuccess.CheckedValue,
                partialSuccess.Warnings.SafeCombine(w.Warnings).ToList(),
                partialSuccess.Issues
            );
        }

        throw new UnknownTypeException($"Unknown type of {result.GetType()}");
    }

    /// <summary>
    /// From a plain success the outcome is taken over directly, since there is nothing earlier to
    /// merge: success stays Success, a warning result becomes Warning with only its own warnings,
    /// and an error becomes Fatal. Unlike WhenWarning, warning is tested before error.
    /// </summary>
    private static IEntityConflict<TR, TOriginal, TAction> WhenSuccess<T, TOriginal, TAction, TR>(
        IResultMonad<TR> result,
        IEntityConflictSuccess<T, TOriginal, TAction> success
    )
        where TAction : IAction
    {
        if (result is IResultSuccess<TR> r)
        {
            return new EntityConflictSuccess<TR, TOriginal, TAction>(success.CheckedValue, r.Value);
        }

        if (result is IResultWarning<TR> w)
        {
            return new EntityConflictWarning<TR, TOriginal, TAction>(success.CheckedValue, w.Value, w.Warnings);
        }

        if (result is IResultError<TR> e)
        {
            return new EntityConflictFatal<TR, TOriginal, TAction>(success.CheckedValue, e.Errors, e.Warnings);
        }

        throw new UnknownTypeException($"Unknown type of {result.GetType()}");
    }

    extension<T, TOriginal, TAction>(IEntityConflict<T, TOriginal, TAction> @this)
        where TAction : IAction
    {
        // Maps the result with a plain function: the state, checked value and all messages stay,
        // and only Result changes. Issue and Fatal skip func and are retyped with To.
        public IEntityConflict<TR, TOriginal, TAction> Select<TR>(
            Func<T, TR> func
        )
        {
            return @this.Type switch
            {
                EntityConflictType.Success => BindSuccess(),
                EntityConflictType.Warning => BindWarning(),
                EntityConflictType.IssuePartialSuccess => BindPartialSuccess(),
                EntityConflictType.Issue => ((IEntityConflictIssueFatal<T, TOriginal, TAction>)@this).To<TR>(),
                EntityConflictType.Fatal => ((IEntityConflictFatal<T, TOriginal, TAction>)@this).To<TR>(),
                _ => throw new ArgumentException($"Unknown type of {@this.Type}", nameof(@this))
            };

            IEntityConflict<TR, TOriginal, TAction> BindWarning()
            {
                var warning = (IEntityConflictWarning<T, TOriginal, TAction>)@this;
                var result = func(warning.Result);
                return new EntityConflictWarning<TR, TOriginal, TAction>(warning.CheckedValue, result, warning.Warnings);
            }

            IEntityConflict<TR, TOriginal, TAction> BindPartialSuccess()
            {
                var partialSuccess = (IEntityConflictPartialSuccess<T, TOriginal, TAction>)@this;
                var result = func(partialSuccess.Result);
                return new EntityConflictIssuePartialSuccess<TR, TOriginal, TAction>
                (
                    result,
                    partialSuccess.CheckedValue,
                    partialSuccess.Warnings,
                    partialSuccess.Issues
                );
            }

            IEntityConflict<TR, TOriginal, TAction> BindSuccess()
            {
                var success = (IEntityConflictSuccess<T, TOriginal, TAction>)@this;
                var result = func(success.Result);
                return new EntityConflictSuccess<TR, TOriginal, TAction>(success.CheckedValue, result);
            }
        }

        // Async twin of Select: func is awaited only for Success, Warning and IssuePartialSuccess,
        // and the issue states are rebuilt around the awaited value.
        public async Task<IEntityConflict<TR, TOriginal, TAction>> Select<TR>(
            Func<T, Task<TR>> func
        )
        {
            switch (@this.Type)
            {
                case EntityConflictType.Success:
                {
                    var success = (IEntityConflictSuccess<T, TOriginal, TAction>)@this;
                    var result = await func(success.Result);
                    return new EntityConflictSuccess<TR, TOriginal, TAction>(success.CheckedValue, result);
                }
                case EntityConflictType.Warning:
                {
                    var warning = (IEntityConflictWarning<T, TOriginal, TAction>)@this;
                    var result = await func(warning.Result);
                    return new EntityConflictWarning<TR, TOriginal, TAction>(
                        warning.CheckedValue,
                        result,
                        warning.Warnings
                    );
                }
                case EntityConflictType.IssuePartialSuccess:
                {
                    var partialSuccess = (IEntityConflictPartialSuccess<T, TOriginal, TAction>)@this;
                    var result = await func(partialSuccess.Result);
                    return new EntityConflictIssuePartialSuccess<TR, TOriginal, TAction>
                    (
                        result,
                        partialSuccess.CheckedValue,
                        partialSuccess.Warnings,
                        partialSuccess.Issues
                    );
                }
                case EntityConflictType.Issue:
                    return ((IEntityConflictIssueFatal<T, TOriginal, TAction>)@this).To<TR>();
                case EntityConflictType.Fatal:
                    return ((IEntityConflictFatal<T, TOriginal, TAction>)@this).To<TR>();
                default:
                    throw new ArgumentException($"Unknown type of {@this.Type}", nameof(@this));
            }
        }
    }

    extension<T, TOriginal, TAction>(Task<IEntityConflict<T, TOriginal, TAction>> thisT) where TAction : IAction
    {
        // Awaits the receiver, then the async Select.
        public async Task<IEntityConflict<TR, TOriginal, TAction>> Select<TR>(
            Func<T, Task<TR>> func
        )
        {
            return await (await thisT).Select(func);
        }
    }

    extension<T, TCheckValue, TAction>(Task<IEntityConflict<T, TCheckValue, TAction>> @this)
        where TAction : IAction
    {
        // Hands the whole awaited conflict, whatever its Type, to func, so func must handle every
        // state itself.
        public async Task<IEntityConflict<T, TCheckValue, TAction>> Run(
            Func<IEntityConflict<T, TCheckValue, TAction>, Task<IEntityConflict<T, TCheckValue, TAction>>> func
        )
        {
            return await func(await @this);
        }
    }

    extension<T, TCheckValue, TAction>(IEntityConflict<T, TCheckValue, TAction> @this)
        where TAction : IAction
    {
        // Passes the conflict to func directly, so a synchronous conflict can join an async chain.
        public async Task<IEntityConflict<T, TCheckValue, TAction>> Run(
            Func<IEntityConflict<T, TCheckValue, TAction>, Task<IEntityConflict<T, TCheckValue, TAction>>> func
        )
        {
            return await func(@this);
        }
    }

    extension<T, TCheckedValue, TAction>(IEntityConflict<T, TCheckedValue, TAction> @this)
        where TAction : IAction
    {
        // Turns an issue state into a partial success with the given result, keeping its checked
        // value, warnings and issues. Any conflict that is not an IEntityConflictIssueFatal is
        // returned unchanged.
        public IEntityConflict<T, TCheckedValue, TAction> ToPartialSuccess(T resultValue)
        {
            if (@this is IEntityConflictIssueFatal<T, TCheckedValue, TAction> issue)
            {
                return new EntityConflictIssuePartialSuccess<T, TCheckedValue, TAction>
                (
                    resultValue,
                    issue.CheckedValue,
                    issue.Warnings,
                    issue.Issues
                );
            }

            return @this;
        }

        // The function form calls resultValue only when the conversion happens, so the value is
        // not built for other states.
        public IEntityConflict<T, TCheckedValue, TAction> ToPartialSuccess(Func<T> resultValue)
        {
            if (@this is IEntityConflictIssueFatal<T, TCheckedValue, TAction> issue)
            {
                return new EntityConflictIssuePartialSuccess<T, TCheckedValue, TAction>
                (
                    resultValue(),
                    issue.CheckedValue,
                    issue.Warnings,
                    issue.Issues
                );
            }

            return @this;
        }
    }

    extension<T, TCheckedValue, TAction>(Task<IEntityConflict<T, TCheckedValue, TAction>> @this)
        where TAction : IAction
    {
        // Awaits the receiver, then converts the completed conflict.
        public async Task<IEntityConflict<T, TCheckedValue, TAction>> ToPartialSuccess(T resultValue)
        {
            return (await @this).ToPartialSuccess(resultValue);
        }

        public async Task<IEntityConflict<T, TCheckedValue, TAction>> ToPartialSuccess(Func<T> resultValue)
        {
            return (await @this).ToPartialSuccess(resultValue);
        }
    }

    /// <summary>
    /// Awaits the conflict and applies SelectOriginal to it, replacing the checked-value type while
    /// leaving the result type T as it is.
    /// </summary>
    public static async Task<IEntityConflict<T, TNewOriginal, TAction>> SelectOriginal<T, TOriginal, TNewOriginal, TAction>(
        this Task<IEntityConflict<T, TOriginal, TAction>> @this,
        Func<TOriginal, TNewOriginal> select
    )
        where TAction : IAction
    {
        return (await @this).SelectOriginal(select);
    }

    // ReSharper disable UnusedParameter.Local
    private static IEntityConflict<T, TOriginal, TAction> RunWhenSuccess<T, TOriginal, TAction>
        (
            this IEntityConflictSuccess<T, TOriginal, TAction> v,
            CheckValueInfo fieldIdentifier,
            Func<TOriginal, IConflict<TAction>> func
        )
        // ReSharper restore UnusedParameter.Local
        where TAction : IAction
    {
        // Runs the field rule on the checked value of a success or warning state and hands the
        // outcome to HandleConflictResultSuccess, which picks the new state.
        var value = v.CheckedValue;

        var result = func(value);
        return HandleConflictResultSuccess(v, result, value, fieldIdentifier);
    }

    // ReSharper disable UnusedParameter.Local
    private static async Task<IEntityConflict<T, TOriginal, TAction>> RunWhenSuccess<T, TOriginal, TAction>
        (
            this IEntityConflictSuccess<T, TOriginal, TAction> v,
            CheckValueInfo checkValueInfo,
            Func<TOriginal, Task<IConflict<TAction>>> func
        )
        // ReSharper restore UnusedParameter.Local
        where TAction : IAction
    {
        var value = v.CheckedValue;

        // The rule is awaited once; the merging is shared with the synchronous overload.
        var result = await func(value);
        return HandleConflictResultSuccess(v, result, value, checkValueInfo);
    }

    private static EntityConflictIssue<T, TOriginal, TAction> CreateConflictIssueFatal<T, TOriginal, TAction>(
        IEntityConflictSuccess<T, TOriginal, TAction> currentSuccess
    ) where TAction : IAction
    {
        // An Issue holds no result, so the success Result is dropped. A warning state keeps its
        // warnings, copied into a new list with ToList, while other success states start with an
        // empty list.
        if (currentSuccess is IEntityConflictWarning<T, TOriginal, TAction> warning)
        {
            return new EntityConflictIssue<T, TOriginal, TAction>
            (
                currentSuccess.CheckedValue,
                warning.Warnings.ToList()
            );
        }

        return new EntityConflictIssue<T, TOriginal, TAction>
            (currentSuccess.CheckedValue, new List<BaseMessage>(0));
    }

    private static EntityConflictIssuePartialSuccess<T, TOriginal, TAction> CreateConflictIssuePartialSuccess<T,
        TOriginal, TAction>(
        IEntityConflictSuccess<T, TOriginal, TAction> currentSuccess
    ) where TAction : IAction
    {
        // Unlike the Issue builder, this keeps Result, so the value produced so far survives a
        // warning or a suggestion.
        if (currentSuccess is IEntityConflictWarning<T, TOriginal, TAction> warning)
        {
            return new EntityConflictIssuePartialSuccess<T, TOriginal, TAction>
            (
                warning.Result,
                currentSuccess.CheckedValue,
                warning.Warnings.ToList()
            );
        }

        return new EntityConflictIssuePartialSuccess<T, TOriginal, TAction>
            (currentSuccess.Result, currentSuccess.CheckedValue, []);
    }

    // ReSharper disable UnusedParameter.Local
    private static IEntityConflict<T, TOriginal, TAction>
        HandleConflictResultSuccess<T, TOriginal, TAction>
        (
            IEntityConflictSuccess<T, TOriginal, TAction> v,
            IConflict<TAction> result,
            TOriginal value,
            CheckValueInfo checkValueInfo
        )
        // ReSharper restore UnusedParameter.Local
        where TAction : IAction
    {
        // Maps one field outcome onto the entity state. Success leaves v as it is, which may still
        // be a Warning; Issue, Fatal and ActionRequired make the state an Issue; Warning and
        // Suggestion make it a partial success. Each outcome that is not already a ConflictIssues
        // is wrapped in one whose four lists take action-required, warning, suggestion and fatal
        // entries, in that order.
        return result.Type switch
        {
            ConflictType.Success => v,
            ConflictType.Issue => BindIssueFatal(),
            ConflictType.Fatal => BindFatalIssue(),
            ConflictType.Warning => BindWarningPartialIssue(),
            ConflictType.ActionRequired => BindActionRequiredIssue(),
            ConflictType.Suggestion => BindSuggestIssue(),
            _ => throw new ArgumentException($"Unknown type result type of {result.Type}", "func")
        };

        // The action-required outcome goes into the first list, named by the field's ShowName and
        // parameters.
        EntityConflictIssue<T, TOriginal, TAction> BindActionRequiredIssue()
        {
            var conflict = CreateConflictIssueFatal(v);
            var issue = new ConflictIssues<TAction>
                (
                    checkValueInfo.ShowName, checkValueInfo.ShowNameParameters,
                    [(ActionRequired<TAction>)result],
                    [],
                    [],
                    []
                )
                ;

            conflict.Add(checkValueInfo.Key, issue);
            return conflict;
        }

        // An Issue outcome already is a ConflictIssues, so it is added as it is under the field
        // key.
        EntityConflictIssue<T, TOriginal, TAction> BindIssueFatal()
        {
            var conflict = CreateConflictIssueFatal(v);
            var issueResult = (ConflictIssues<TAction>)result;
            conflict.Add(checkValueInfo.Key, issueResult);
            return conflict;
        }

        // A fatal outcome goes into the last list, and the state becomes a blocking Issue.
        EntityConflictIssue<T, TOriginal, TAction> BindFatalIssue()
        {
            var conflict = CreateConflictIssueFatal(v);
            var issue = new ConflictIssues<TAction>
                (
                    checkValueInfo.ShowName, checkValueInfo.ShowNameParameters,
                    [],
                    [],
                    [],
                    [(IConflictFatal)result]
                )
                ;

            conflict.Add(checkValueInfo.Key, issue);
            return conflict;
        }

        // A warning goes into the second list; the state becomes a partial success, so Result
        // stays available.
        EntityConflictIssuePartialSuccess<T, TOriginal, TAction> BindWarningPartialIssue()
        {
            var conflict = CreateConflictIssuePartialSuccess(v);
            var issue = new ConflictIssues<TAction>
                (
                    checkValueInfo.ShowName, checkValueInfo.ShowNameParameters,
                    [],
                    [(Warning<TAction>)result],
                    [],
                    []
                )
                ;

            conflict.Add(checkValueInfo.Key, issue);
            return conflict;
        }

        // A suggestion goes into the third list and, like a warning, leaves the state a partial
        // success.
        EntityConflictIssuePartialSuccess<T, TOriginal, TAction> BindSuggestIssue()
        {
            var conflict = CreateConflictIssuePartialSuccess(v);
            var issue = new ConflictIssues<TAction>
                (
                    checkValueInfo.ShowName, checkValueInfo.ShowNameParameters,
                    [],
                    [],
                    [(ISuggestAction<TAction>)result],
                    []
                )
                ;

            conflict.Add(checkValueInfo.Key, issue);
            return conflict;
        }
    }

    /// <summary>
    /// Awaits the conflict and converts it with ToResult.
    /// </summary>
    public static async Task<IResultMonad<T>> ToResult<T, TCheckType, TAction>
    (this Task<IEntityConflict<T, TCheckType, TAction>> @this)
        where TAction : IAction
    {
        return (await @this).ToResult();
    }

    /// <summary>
    /// Awaits the conflict and converts it with ToResultApi.
    /// </summary>
    public static async Task<IResultMonad<T>> ToResultApi<T, TCheckType, TAction>
    (
        this Task<IEntityConflict<T, TCheckType, TAction>> @this
    )
        where TAction : IAction
    {
        return (await @this).ToResultApi();
    }

    /// <summary>
    /// Turns an outer result that holds a conflict into the conflict. A value result yields the
    /// inner conflict; an error result has no conflict and so no checked value, so
    /// defaultCheckingValue fills one into a new Fatal carrying the error's errors and warnings.
    /// Any other result type throws.
    /// </summary>
    public static IEntityConflict<TR, TCheckingType, TAction> UnwrapEntityConflict<TR, TCheckingType, TAction>
    (
        this IResultMonad<IEntityConflict<TR, TCheckingType, TAction>> @this,
        TCheckingType defaultCheckingValue
    )
        where TAction : IAction
    {
        return @this switch
        {
            IResultValue<IEntityConflict<TR, TCheckingType, TAction>> value => value.Value,
            IResultError<IEntityConflict<TR, TCheckingType, TAction>> error => new EntityConflictFatal<TR, TCheckingType,
                TAction>(
                defaultCheckingValue,
                error.Errors,
                error.Warnings
            ),
            _ => throw new UnknownTypeException($"Unknown type of {@this.GetType()}")
        };
    }

    /// <summary>
    /// Awaits the outer result, then unwraps it with the given default checking value.
    /// </summary>
    public static async Task<IEntityConflict<TR, TCheckingType, TAction>> Unwrap<TR, TCheckingType, TAction>(
        this Task<IResultMonad<IEntityConflict<TR, TCheckingType, TAction>>> thisT,
        TCheckingType defaultCheckingValue
    )
        where TAction : IAction
    {
        return (await thisT).UnwrapEntityConflict(defaultCheckingValue);
    }

    /// <summary>
    /// Converts an API message into a single conflict: Error becomes ConflictFatal, Warning and
    /// ErrorOccurred become Warning, and every other type becomes Success.
    /// </summary>
    public static IConflict<T> From<T>(this ApiResultMessage message)
        where T : IAction
    {
        return message.Type switch
        {
            ApiResultMessageType.Error => new ConflictFatal<T>([
                new BaseMessage(
                    message.Token,
                    message.Message,
                    message.TokenData.AggregateSafe(new Dictionary<string, object>(1), (dict, keyValue) =>
                    {
                        // Token data is written through the indexer, so a repeated key keeps its
                        // last value instead of throwing as Add would; the seed dictionary starts
                        // with capacity 1.
                        dict[keyValue.Key] = keyValue.Value;
                        return dict;
                    })
                )
            ]),
            ApiResultMessageType.Warning or ApiResultMessageType.ErrorOccurred => new Warning<T>(
                default!,
                [new BaseMessage(message.Token, message.Message, message.TokenData.ConvertApiTokenData())]
            ),
            _ => new Success<T>()
        };
    }
}
