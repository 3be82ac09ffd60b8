/*
 * Declares approval roles and the links that tie a role to an approval level, plus a collection of
 * such links. Each is an interface with a class that derives from BusinessComponent or
 * BusinessCollection. The classes declare only keys and references, so the Load, Delete and Add
 * members that the interfaces ask for must be inherited from those base types. A link reaches its
 * role and its level through the base's Reference helper, so both are read-only on the link.
 */
using System;
using System.Collections.Generic;

using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Billing
{
    /// <summary>A role whose holders may approve at the levels it is linked to.</summary>
    public interface IApprovalRole : IComponent
    {
        int ApprovalRoleKey { get; set; }
        string ApprovalRoleName { get; set; }
        Result Load(Func<IApprovalRole, bool> predicate);
    }

    public class ApprovalRole : BusinessComponent<IApprovalRole>, IApprovalRole
    {
        public int ApprovalRoleKey { get; set; }
        public string ApprovalRoleName { get; set; }
    }

    /// <summary>The link of a role to a level.</summary>
    public interface IApprovalLevelRole : IComponent
    {
        int ApprovalLevelRoleKey { get; set; }
        IApprovalRole ApprovalRole { get; }
        IApprovalLevel ApprovalLevel { get; }
        Result Load(Func<IApprovalLevelRole, bool> predicate);
        Result Delete();
    }

    public class ApprovalLevelRole : BusinessComponent<IApprovalLevelRole>, IApprovalLevelRole
    {
        public int ApprovalLevelRoleKey { get; set; }
        public IApprovalRole ApprovalRole { get { return Reference<IApprovalRole>(); } }
        public IApprovalLevel ApprovalLevel { get { return Reference<IApprovalLevel>(); } }
    }

    public interface IApprovalLevelRoleCollection : IComponent, IEnumerable<IApprovalLevelRole>
    {
        int Count { get; }
        Result Load(Func<IApprovalLevelRole, bool> predicate);
        /// <summary>
        /// Add takes a link object that the caller has already built, rather than a role or a
        /// level.
        /// </summary>
        Result Add(IApprovalLevelRole approvalLevelRole);
    }

    public class ApprovalLevelRoleCollection : BusinessCollection<IApprovalLevelRole>, IApprovalLevelRoleCollection
    {
    }
}
