using System;
using System.Collections.Generic;

using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Billing
{
    /// <summary>
    /// Bypass schemes let a level whose bypass amount is reached be skipped; FullySequential
    /// schemes pass every level in turn and keep no bypass amount.
    /// </summary>
    public enum ApprovalStyle
    {
        Bypass,
        FullySequential
    }

    /// <summary>
    /// A scheme of a group, ordered by priority inside it, with the formulas run at the start and
    /// end of an approval.
    /// </summary>
    public interface IApprovalScheme : IComponent
    {
        int ApprovalSchemeKey { get; set; }
        string SchemeName { get; set; }
        short PriorityOrder { get; set; }
        ApprovalStyle ApprovalStyle { get; set; }
        IApprovalGroup ApprovalGroup { get; }
        IEventHandler InitialLevelFormula { get; }
        IEventHandler EarlyRejectionFormula { get; }
        IEventHandler EarlyFinalApprovalFormula { get; }
        IEventHandler PostFinalApprovalFormula { get; }
        IEventHandler PostRejectionFormula { get; }
        Result Load();
        Result Load(Func<IApprovalScheme, bool> predicate);
        Result Add();
        Result Update();
    }

    public class ApprovalScheme : BusinessComponent<IApprovalScheme>, IApprovalScheme
    {
        public int ApprovalSchemeKey { get; set; }
        public string SchemeName { get; set; }
        public short PriorityOrder { get; set; }
        public ApprovalStyle ApprovalStyle { get; set; }
        public IApprovalGroup ApprovalGroup { get { return Reference<IApprovalGroup>(); } }
        public IEventHandler InitialLevelFormula { get { return Reference<IEventHandler>(); } }
        public IEventHandler EarlyRejectionFormula { get { return Reference<IEventHandler>(); } }
        public IEventHandler EarlyFinalApprovalFormula { get { return Reference<IEventHandler>(); } }
        public IEventHandler PostFinalApprovalFormula { get { return Reference<IEventHandler>(); } }
        public IEventHandler PostRejectionFormula { get { return Reference<IEventHandler>(); } }
    }

    public interface IApprovalSchemeCollection : IComponent, IEnumerable<IApprovalScheme>
    {
        int Count { get; }
        IApprovalScheme this[int index] { get; }
        Result Load(Func<IApprovalScheme, bool> predicate);
        Result Load(Func<IApprovalScheme, bool> predicate, Func<IApprovalScheme, object> orderBy);
    }

    public class ApprovalSchemeCollection : BusinessCollection<IApprovalScheme>, IApprovalSchemeCollection
    {
    }
}
