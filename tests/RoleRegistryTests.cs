/*
 * Exercises RoleRegistry on its own, with no engine or menu. The off set decides availability, and
 * each apply callback records "id True" or "id False" in log, so the tests can check ids,
 * ordering, return values and the exact on/off sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HostRoleSeries;
using Xunit;

public class RoleRegistryTests
{
    readonly RoleRegistry roles = new RoleRegistry();
    readonly List<string> log = new List<string>();
    readonly HashSet<string> off = new HashSet<string>();

    void Add(string id, int order) => roles.Register(new RoleEntry(id, id, "", order, () => !off.Contains(id), on => log.Add(id + " " + on)));

    [Fact]
    public void RegisterRefusesEmptyDuplicateAndNoneIds_AndEntriesAreOrderedByOrderThenId()
    {
        Add("b", 1); Add("a", 1); Add("c", 0);
        foreach (string id in new[] { "", "none", "a" }) Assert.Throws<ArgumentException>(() => Add(id, 5));
        // c has the lowest order. a and b tie on order 1 and then go by id.
        Assert.Equal(new[] { "c", "a", "b" }, roles.Entries.Select(e => e.Id));
    }

    [Fact]
    public void SelectTurnsOldOffAndNewOn_RefusingUnknownAndUnavailable()
    {
        Add("a", 1); Add("b", 2); off.Add("b");
        Assert.True(roles.Select("a"));
        // Refused selections call no callback, as the final log shows.
        Assert.False(roles.Select("b"));
        Assert.False(roles.Select("x"));
        off.Clear();
        Assert.True(roles.Select("b"));
        Assert.Equal(new[] { "a True", "a False", "b True" }, log);
        Assert.Equal("b", roles.ActiveId);
    }

    [Fact]
    public void InitialKeepsNone_AppliesAvailablePreferred_ElseFirstAvailable()
    {
        Add("a", 1); Add("b", 2); off.Add("a");
        Assert.Equal("none", roles.Initial("none"));
        Assert.Equal("b", roles.Initial("b"));
        // An unavailable preferred role gives none rather than the first available role. Only the
        // empty preference is shown falling back, here to b.
        Assert.Equal("none", roles.Initial("a"));
        Assert.Equal("b", roles.Initial(""));
        off.Add("b");
        Assert.Equal("none", roles.Initial(null));
    }

    [Fact]
    public void ValidateAndRemoveTurnTheActiveRoleOff()
    {
        Add("a", 1); Add("b", 2);
        roles.Select("a");
        off.Add("a");
        roles.Validate();
        Assert.Equal("none", roles.ActiveId);
        roles.Select("b");
        roles.Remove("b");
        Assert.Equal("none", roles.ActiveId);
        Assert.DoesNotContain(roles.Entries, e => e.Id == "b");
        Assert.Equal(new[] { "a True", "a False", "b True", "b False" }, log);
    }
}
