/*
 * Declares the approval group as an interface and a business component class, plus a collection of
 * groups. The class declares only the key, the name and the formula reference, so Load, Add and
 * Update must come from its BusinessComponent base. The collection's Count and Load overloads must
 * likewise come from BusinessCollection.
 */
using System;
using System.Collections.Generic;

using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Billing
{
    /// <summary>
    /// A named group of approval schemes. Its scheme-selection formula picks the scheme that
    /// applies.
    /// </summary>
    public interface IApprovalGroup : IComponent
    {
        int ApprovalGroupKey { get; set; }
        string ApprovalGroupName { get; set; }
        IEventHandler SchemeFormula { get; }
        Result Load();
        Result Add();
        Result Update();
    }

    public class ApprovalGroup : BusinessComponent<IApprovalGroup>, IApprovalGroup
    {
        public int ApprovalGroupKey { get; set; }
        public string ApprovalGroupName { get; set; }
        /// <summary>
        /// SchemeFormula has no setter and no backing field here; its value comes from the base's
        /// Reference helper.
        /// </summary>
        public IEventHandler SchemeFormula { get { return Reference<IEventHandler>(); } }
    }

    public interface IApprovalGroupCollection : IComponent, IEnumerable<IApprovalGroup>
    {
        int Count { get; }
        Result Load();
        Result Load(Func<IApprovalGroup, bool> predicate);
    }

    public class ApprovalGroupCollection : BusinessCollection<IApprovalGroup>, IApprovalGroupCollection
    {
    }
}
