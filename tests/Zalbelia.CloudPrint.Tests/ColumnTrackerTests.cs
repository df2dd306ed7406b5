/*
 * Tests the column tracker, which records which fields of a type are selected. A selection is
 * built by ColumnObjectBuilder, from a flat list of names, or by hand from ColumnSingle, object
 * and array nodes. It is then queried with Contains, Any, WithChild and WithChildren.
 * ColumnObjectUpdater uses a selection of form fields to copy only those fields onto an entity.
 */
using Zalbelia.Utils.ColumnTracker;

namespace Zalbelia.CloudPrint.Tests;

public class ColumnTrackerTests
{
    private class Person
    {
        public string Name { get; set; } = "";
        public int Age { get; set; }
        public int Score { get; set; }
        public Address Home { get; set; } = new();
        public List<Person> Kids { get; set; } = [];
    }

    private class Address
    {
        public string City { get; set; } = "";
        public string Street { get; set; } = "";
    }

    private class PersonForm
    {
        public string FullName { get; set; } = "";
        public string Years { get; set; } = "";
        public int Bonus { get; set; }
        public int Extra { get; set; }
    }

    /// <summary>
    /// Maps each name to a leaf ColumnSingle of the same name.
    /// </summary>
    private static Dictionary<string, IColumnValue> Columns(params string[] names) =>
        names.ToDictionary(name => name, IColumnValue (name) => new ColumnSingle(name));

    [Fact]
    public void BuilderAndFlatSelectTheNamedFields()
    {
        var built = new ColumnObjectBuilder<Person>("Root").Add(p => p.Name).Add(p => p.Home).Build();
        Assert.True(built.Contains(p => p.Name));
        Assert.False(built.Contains(p => p.Age));
        // Any is true when at least one of the given fields is selected, and false when none is
        // given.
        Assert.True(built.Any<object>(p => p.Age, p => p.Home));
        Assert.False(built.Any<object>());
        var ran = new List<string>();
        // WhenColumn runs its action only for a selected field and returns the tracker, so calls
        // chain.
        built.WhenColumn(p => p.Name, () => ran.Add("name")).WhenColumn(p => p.Age, () => ran.Add("age"));
        Assert.Equal(["name"], ran);
        built.RemoveColumn(p => p.Name);
        Assert.False(built.Contains(p => p.Name));
        // Home is still selected after Name is removed.
        Assert.True(built.HasColumn());

        // Names match fields regardless of case.
        var flat = new[] { "NAME", "home" }.Flat<Person>();
        Assert.True(flat.Contains(p => p.Name) && flat.Contains(p => p.Home));
        Assert.False(flat.Contains(p => p.Age));
        Assert.False(Array.Empty<string>().Flat<Person>().HasColumn());
        // A null name list selects every field, down through children such as Kids.
        Assert.True(((string[]?)null).Flat<Person>().Contains(p => p.Age));
        Assert.True(((string[]?)null).Flat<Person>().WithChildren(p => p.Kids).Get(0).Contains(k => k.Age));
    }

    [Fact]
    public void ChildrenAnswerForTheirOwnFieldsAndMissingOnesSelectNothing()
    {
        // A Kids element, named by its index, that selects only Name.
        var firstKid = ColumnObjectExt.Create(typeof(Person), "0", Columns("Name"));
        var root = new ColumnObject<Person>("Root", new Dictionary<string, IColumnValue>(Columns("Name"))
        {
            ["Home"] = ColumnObjectExt.Create(typeof(Address), "Home", Columns("City")),
            ["Kids"] = ColumnArrayExt.Create(typeof(Person), [firstKid]),
        });

        var home = root.WithChild(p => p.Home);
        Assert.True(home.Contains(a => a.City));
        Assert.False(home.Contains(a => a.Street));
        Assert.True(root.WithChild("Home").Contains("City"));
        // A leaf column counts as containing any sub-field, yet WithChild on it reports no column,
        // as the assert on HasColumn shows.
        Assert.True(root.WithChild("Name").Contains("anything"));
        Assert.False(root.WithChild("Missing").Contains("City"));
        Assert.False(root.WithChild(p => p.Name).HasColumn());

        var kids = root.WithChildren(p => p.Kids);
        Assert.Equal(1, kids.Count);
        Assert.True(kids.Get(0).Contains(k => k.Name));
        Assert.False(kids.Get(0).Contains(k => k.Age));
        // An index past the end selects nothing rather than throwing.
        Assert.False(kids.Get(1).Contains(k => k.Name));
        Assert.True(root.WithChildren<Person>("Kids", 0).Contains(k => k.Name));
        Assert.Equal(1, root.WithChildren("Kids").Count);
        // WithChildren on a leaf column or on a missing column throws.
        Assert.Equal("Expected a column to be a column array.", Assert.Throws<Exception>(() => root.WithChildren("Name")).Message);
        Assert.Throws<Exception>(() => root.WithChildren("Missing"));
        // An array whose element is a leaf column rather than a column object is refused.
        Assert.Throws<ArgumentException>(() => ColumnArrayExt.Create(typeof(Person), [new ColumnSingle("Name")]));
    }

    [Fact]
    public void UpdaterCopiesOnlySelectedFieldsAndRecordsTheirNames()
    {
        var written = new List<string>();
        var person = new Person { Name = "old", Age = 1, Score = 10 };
        var form = new PersonForm { FullName = "New", Years = "42", Bonus = 2, Extra = 3 };

        // Only Years and Extra of the form are selected.
        new ColumnObjectUpdater<Person, PersonForm>(written, new[] { "Years", "Extra" }.Flat<PersonForm>(), person, form)
            .Update(f => f.FullName, p => p.Name)
            .Update(f => f.Years, int.Parse, p => p.Age)
            .Update(f => f.Bonus, f => f.Extra, (bonus, extra, score) => score + bonus + extra, p => p.Score);

        // FullName is not selected, so Name stays old. Score is updated because Extra is selected,
        // even though Bonus is not: 10 + 2 + 3 = 15.
        Assert.Equal(("old", 42, 15), (person.Name, person.Age, person.Score));
        // Only the target fields actually written are recorded, by property name.
        Assert.Equal(["Age", "Score"], written);
        var updater = new ColumnObjectUpdater<Person, PersonForm>(written, new[] { "x" }.Flat<PersonForm>(), person, form);
        // A selector that is not a plain member access is refused, even though the field is not
        // selected.
        Assert.Throws<ArgumentException>(() => updater.Update(f => f.FullName.Trim(), p => p.Name));
    }
}
