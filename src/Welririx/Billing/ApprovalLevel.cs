using System;
using System.Collections.Generic;

using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Billing
{
    /// <summary>Where an approval goes after this level: the next level up, a formula's choice, or a given level.</summary>
    public enum ApprovalOptionType
    {
        NextLevel,
        Formula,
        SpecificLevel
    }

    /// <summary>Where a rejection goes after this level: the previous level, a formula's choice, or a given level.</summary>
    public enum RejectionOptionType
    {
        PreviousLevel,
        Formula,
        SpecificLevel
    }

    /// <summary>
    /// A level of a scheme: the amount it may approve up to, the roles that approve at it, and
    /// where an approval or a rejection goes next.
    /// </summary>
    public interface IApprovalLevel : IComponent
    {
        int ApprovalLevelKey { get; set; }
        string ApprovalLevelName { get; set; }
        IApprovalScheme ApprovalScheme { get; }
        decimal ApproveUptoAmount { get; set; }
        decimal ByPassAmount { get; set; }
        ApprovalOptionType ApprovalOption { get; set; }
        RejectionOptionType RejectionOption { get; set; }
        IApprovalLevel ApprovalOptionSpecific { get; }
        IApprovalLevel RejectionOptionSpecific { get; }
        IEventHandler ApprovalOptionFormula { get; }
        IEventHandler RejectionOptionFormula { get; }
        IApprovalLevelRoleCollection ApprovalLevelRoles { get; }
        bool ProcessCollectionsRecursively { get; set; }
        Result Load();
        Result Load(Func<IApprovalLevel, bool> predicate);
        Result Add();
        Result Update();
        Result BeginTransaction();
        Result CommitTransaction();
        Result RollBackTransaction();
    }

    public class ApprovalLevel : BusinessComponent<IApprovalLevel>, IApprovalLevel
    {
        public int ApprovalLevelKey { get; set; }
        public string ApprovalLevelName { get; set; }
        public IApprovalScheme ApprovalScheme { get { return Reference<IApprovalScheme>(); } }
        public decimal ApproveUptoAmount { get; set; }
        public decimal ByPassAmount { get; set; }
        public ApprovalOptionType ApprovalOption { get; set; }
        public RejectionOptionType RejectionOption { get; set; }
        public IApprovalLevel ApprovalOptionSpecific { get { return Reference<IApprovalLevel>(); } }
        public IApprovalLevel RejectionOptionSpecific { get { return Reference<IApprovalLevel>(); } }
        public IEventHandler ApprovalOptionFormula { get { return Reference<IEventHandler>(); } }
        public IEventHandler RejectionOptionFormula { get { return Reference<IEventHandler>(); } }
        public IApprovalLevelRoleCollection ApprovalLevelRoles { get { return Reference<IApprovalLevelRoleCollection>(); } }
    }

    public interface IApprovalLevelCollection : IComponent, IEnumerable<IApprovalLevel>
    {
        int Count { get; }
        Result Load(Func<IApprovalLevel, bool> predicate);
        Result Load(Func<IApprovalLevel, bool> predicate, Func<IApprovalLevel, object> orderBy);
    }

    public class ApprovalLevelCollection : BusinessCollection<IApprovalLevel>, IApprovalLevelCollection
    {
    }
}
