/*
 * Lets a user pick a type definition and, for enumeration types, the member names used for display
 * and for value. Setting SelectedTypeDefinition runs a change callback. That callback rebuilds
 * AvailableMembers from the enumeration's simple properties, sorted by name. For any other kind of
 * type, or for no selection, it sets the list to null. The selected type and both member names
 * bind two-way by default, while TypeDefinitions is an input list supplied by the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MiriRa.Enumeration;
using MiriRa.TypeDefinition;

namespace Renravel.UI.Common.UserControls
{
    public class RenravelViewDataSourceChooser : Control
    {
        //note - these don't manipulate anything on the backing ViewDefinition - so need to be updated before these are called
        public static readonly DependencyProperty AvailablePropertiesProperty =
            DependencyProperty.Register
            (
                "AvailableProperties",
                typeof(IEnumerable<SelectableMember>),
                typeof(RenravelViewDataSourceChooser),
                new FrameworkPropertyMetadata
                (
                    null
                )
            );

        public static readonly DependencyProperty SelectedDisplayMemberProperty =
            DependencyProperty.Register
            (
                nameof(SelectedDisplayMember),               
                typeof (string),
                typeof (RenravelViewDataSourceChooser),
                new FrameworkPropertyMetadata
                (
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                )
            );

        /// <summary>
        /// Registered under the CLR property name, so bindings by that name resolve to this property.
        /// </summary>
        public static readonly DependencyProperty SelectedTypeDefinitionProperty =
            DependencyProperty.Register
            (
                nameof(SelectedTypeDefinition),
                typeof(ITypeDefinition),
                typeof(RenravelViewDataSourceChooser),
                new FrameworkPropertyMetadata
                (
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (o, as_) =>
                    {
                        var chooser = (RenravelViewDataSourceChooser) o;

                        // Starts as null so that every path that finds no enumeration definition
                        // clears the list instead of leaving members of an earlier type.
                        IEnumerable<SelectableMember> members = null;

                        if (chooser.SelectedTypeDefinition != null)
                        {
                            var enumModelDefinition = chooser.SelectedTypeDefinition.ModelDefinition as IEnumerationEntityDefinition;

                            if (enumModelDefinition != null) //careful here as this could also be a list/table or selection model definition
                            {
                                var enumMembers = new List<SelectableMember>();

                                // Only simple properties become members, each wrapped in a
                                // SelectableMember carrying just its name.
                                enumMembers.AddRange(enumModelDefinition.Properties.SimpleProperties.Select(property => new SelectableMember {Name = property.Name}));                                

                                // OrderBy is deferred and stable, so names Value, Code, Code come
                                // out as Code, Code, Value with duplicates kept, and the sort runs
                                // again each time the list is enumerated.
                                members = enumMembers.OrderBy(member=>member.Name);
                            }
                        }

                        // Assigned through the CLR setter, which writes
                        // AvailablePropertiesProperty.
                        chooser.AvailableMembers = members;
                    }
                )
            );

        public static readonly DependencyProperty SelectedValueMemberProperty = 
            DependencyProperty.Register
            (
                nameof(SelectedValueMember),
                typeof(string),
                typeof(RenravelViewDataSourceChooser),
                new FrameworkPropertyMetadata
                (
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                )
            );

        public static readonly DependencyProperty TypeDefinitionsProperty =                          
            DependencyProperty.Register("TypeDefinitions", typeof(IEnumerable<ITypeDefinition>), 
                typeof(RenravelViewDataSourceChooser), new FrameworkPropertyMetadata(null));

        public IEnumerable<ITypeDefinition> TypeDefinitions
        {
            get { return (IEnumerable<ITypeDefinition>) GetValue(TypeDefinitionsProperty); }
            set { SetValue(TypeDefinitionsProperty, value); }
        }

        public ITypeDefinition SelectedTypeDefinition
        {
            get { return (ITypeDefinition) GetValue(SelectedTypeDefinitionProperty); }
            set { SetValue(SelectedTypeDefinitionProperty, value); }
        }      

        public IEnumerable<SelectableMember> AvailableMembers
        {
            get { return (IEnumerable<SelectableMember>) GetValue(AvailablePropertiesProperty); }
            set { SetValue(AvailablePropertiesProperty, value); }
        }

        public string SelectedDisplayMember
        {
            // Convert.ToString turns an unset null value into an empty string, so this getter
            // returns "" rather than null, while the binding source still receives whatever was
            // set.
            get { return Convert.ToString(GetValue(SelectedDisplayMemberProperty)); }
            set { SetValue(SelectedDisplayMemberProperty, value); }
        }

        public string SelectedValueMember
        {
            get { return Convert.ToString(GetValue(SelectedValueMemberProperty)); }
            set { SetValue(SelectedValueMemberProperty, value); }
        }

        /// <summary>
        /// Minimal item type for the member list, giving the template a Name to bind to.
        /// </summary>
        public class SelectableMember 
        {
            public string Name { get; set; }
        }
    }
}
