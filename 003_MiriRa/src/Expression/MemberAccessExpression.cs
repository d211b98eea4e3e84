/*
 * Models a dotted access such as owner.member as a node with an owner part and a member part,
 * where the member may itself be another access, forming a chain. Assigning either part, or this
 * node's own parent, rewires parent links: the member points to the owner and the owner points to
 * this node's parent. Two factories build accesses from a type member or from a process parameter.
 * ToString joins the parts with a dot and drops the owner when its text is blank.
 */
namespace MiriRa.Expression
{
    using System;
    using System.Linq;

    using Renravel.Common;
    using MiriRa.BoundedContext;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using MiriRa.VariableDefinition;

    public class MemberAccessExpression : MemberAccessComponent, IMemberAccessExpression
    {
        private MemberAccessComponent astMember;

        private MemberAccessComponent astOwner;

        public override int Id => 5013;

        /// <summary>
        /// Interface-facing view of AstOwner; the setter casts, so a value that is not a
        /// MemberAccessComponent throws InvalidCastException.
        /// </summary>
        public IMemberAccessComponent Owner
        {
            get
            {
                return this.AstOwner;
            }

            set
            {
                this.AstOwner = (MemberAccessComponent)value;
            }
        }

        public IMemberAccessComponent Member
        {
            get
            {
                return this.AstMember;
            }

            set
            {
                this.AstMember = (MemberAccessComponent)value;
            }
        }

        public MemberAccessComponent AstMember
        {
            get
            {
                return this.astMember;
            }

            set
            {
                this.astMember = value;
                // Re-links parents after each change; if the owner is still null, nothing is
                // linked until it is set.
                this.HandleParentSetterCall();
            }
        }

        public MemberAccessComponent AstOwner
        {
            get
            {
                return this.astOwner;
            }

            set
            {
                this.astOwner = value;
                this.HandleParentSetterCall();
            }
        }

        public MemberAccessExpression()
        {
        }

        public static MemberAccessExpression CreateFromTypeMember(ITypeDefinition sourceType, string memberName)
        {
            try
            {
                // A missing or invalid source type yields an access whose owner, member and result
                // are all typed InvalidTypeDefinition, and the member name is kept for display.
                if (sourceType == null || sourceType.IsInstanceOf<InvalidTypeDefinition>())
                {
                    return new MemberAccessExpression
                    {
                        Owner = new IdentifierExpression
                        {
                            StringValue = null,
                            DataType = new InvalidTypeDefinition()
                        },
                        Member = new IdentifierExpression
                        {
                            StringValue = memberName,
                            DataType = new InvalidTypeDefinition()
                        },
                        DataType = new InvalidTypeDefinition()
                    };
                }

                // Parses the name against the type's members. A result that is not a member access
                // component becomes null through the as-cast and is replaced by an identifier with
                // an invalid type.
                var memberAccess = CreateExpressionFromString(memberName, sourceType) as IMemberAccessComponent;
                memberAccess = memberAccess ?? new IdentifierExpression
                {
                    StringValue = memberName,
                    DataType = new InvalidTypeDefinition()
                };

                // The owner is a nameless identifier typed as the source type, so ToString shows
                // only the member; the whole access takes the member's data type.
                return new MemberAccessExpression
                {
                    Owner = new IdentifierExpression
                    {
                        StringValue = null,
                        DataType = sourceType,
                    },
                    Member = memberAccess,
                    DataType = memberAccess.DataType
                };
            }
            catch(Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating an expression for a type member");
                throw;
            }
        }

        public static MemberAccessExpression CreateFromProcessParameter(IProcessDefinition sourceProcess, string parameterName)
        {
            try
            {
                // Takes the first input or output variable whose name matches; when none matches,
                // the member and the access both get a null data type.
                var dataType = (from variable in sourceProcess.RetrieveInputOutputVariables()
                                where variable.MemberName == parameterName
                                select variable).FirstOrDefault()?.DataType;

                return new MemberAccessExpression
                {
                    Owner = new IdentifierExpression
                    {
                        StringValue = null,
                        DataType = null,
                    },
                    Member = new IdentifierExpression
                    {
                        StringValue = parameterName,
                        DataType = dataType
                    },
                    DataType = dataType
                };
            }
            catch(Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating an expression for a process parameter");
                throw;
            }
        }

        public override void Accept(IExpressionVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "processing member access expression [{0}]", this);
                throw;
            }
        }

        public override string ToString()
        {
            var owner = Convert.ToString(this.Owner);

            if (!string.IsNullOrWhiteSpace(owner))
            {
                return owner + "." + Convert.ToString(this.Member);
            }

            return Convert.ToString(this.Member);
        }

        public IMemberAccessExpression GetLastMemberAccessExpression()
        {
            try
            {
                // Follows Member links while they are accesses and returns the deepest one.
                // Example: if A's member is access B and B's member is identifier c, the result is
                // B.
                var result = this as IMemberAccessExpression;
                IExpression currentExpression = this;

                while (currentExpression is IMemberAccessExpression)
                {
                    result = (IMemberAccessExpression)currentExpression;
                    currentExpression = result.Member;
                }

                return result;
            }
            catch(Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting last member access expression in the chain of member access expression [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Runs when this node's parent changes, so the owner picks up the new parent.
        /// </summary>
        protected override void HandleOnParentSetEvent(object sender, EventArgs eventArgs)
        {
            this.HandleParentSetterCall();
        }

        private static IExpression CreateExpressionFromString(string expressionBuilder, ITypeDefinition sourceType)
        {
            // Combines the type's initialization members with its declared members when it is a
            // member container; Union drops duplicates by element equality.
            var container = sourceType as ITypeMemberContainer;

            var members = sourceType.InitializationMembers;

            if (container != null)
            {
                members = members.Union(container.Members);
            }

            var variables = new VariableDefinitionCollection();

            foreach (var member in members)
            {
                // Each member is registered as a Member-kind variable so the parser can resolve
                // the name within the type.
                variables.DefineVariable(member.MemberName, member.DataType, VariableType.Member);
            }

            return ExpressionParser.Current.Parse(expressionBuilder, variables, GlobalContext.Current);
        }

        private void HandleParentSetterCall()
        {
            // The member's parent becomes the owner, not this node, and the owner takes this
            // node's parent only when one exists.
            if (this.AstOwner != null)
            {
                if (this.AstMember != null)
                {
                    this.AstMember.ParentExpression = this.AstOwner;
                }

                if (this.ParentExpression != null)
                {
                    this.AstOwner.ParentExpression = this.ParentExpression;
                }
            }
        }
    }
}
