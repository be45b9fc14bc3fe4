/*
 * Defines named variables for expressions. A variable's Value is either a plain object or, by
 * default, a collection of further named members, so variables nest like records. Both the
 * variable and its member collection act as property providers: the engine asks for a property by
 * name and receives an ExpressionValueProperty bound to that member's Value. Lookup is a linear
 * search by exact name, and the first matching member wins.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    public class GenericVariable : IPropertyProvider
    {
        public GenericVariable(string name)
        {
            this.Name = name;
            this.Value = new GenericVariableCollection();
        }

        public string Name { get; private set; }
        public object Value { get; set; }

        /// <summary>
        /// Null whenever Value has been set to something other than a member collection, which
        /// hides every member from lookup.
        /// </summary>
        GenericVariableCollection Members
        {
            get { return this.Value as GenericVariableCollection; }
        }

        public GenericVariable GetMember(string name)
        {
            if (this.Members != null)
            {
                return this.Members.GetVariable(name);
            }
            return null;
        }

        /// <summary>
        /// If Value holds a scalar, it is replaced by a new empty collection and the scalar is
        /// lost. Names are not checked for duplicates, so a second member added under the same name
        /// is never returned by GetMember.
        /// </summary>
        public GenericVariable AddMember(string name)
        {
            if (this.Members == null)
            {
                this.Value = new GenericVariableCollection();
            }
            GenericVariable newMember = new GenericVariable(name);
            this.Members.Add(newMember);
            return newMember;
        }

        /// <summary>
        /// Reading a missing member throws, with the message naming it as Name.propertyName.
        /// </summary>
        public object GetProperty(string propertyName)
        {
            GenericVariable member = GetMember(propertyName);
            if (member == null)
                throw new Exception("'" + this.Name + "." + propertyName + "' doesn't exist.");
            return new ExpressionValueProperty(member, "Value");
        }

        /// <summary>
        /// Asking for property info creates the member on demand, so a later GetProperty with that
        /// name succeeds. The PropertyInfo returned is always that of GenericVariable.Value,
        /// whichever member was named.
        /// </summary>
        public PropertyInfo GetPropertyInfo(string propertyName)
        {
            GenericVariable member = GetMember(propertyName);
            if (member == null)
            {
                member = AddMember(propertyName);
            }
            return typeof(GenericVariable).GetProperty("Value");
        }
    }

    class GenericVariableCollection : Collection<GenericVariable>, IPropertyProvider
    {
        /// <summary>
        /// Reading an unknown name returns null; writing to one creates the variable first, so
        /// assignment also serves as declaration.
        /// </summary>
        public object this[string name]
        {
            get
            {
                GenericVariable found = this.GetVariable(name);
                if (found != null)
                {
                    return found.Value;
                }
                return null;
            }
            set
            {
                GenericVariable found = GetVariable(name);
                if (found == null)
                {
                    found = new GenericVariable(name);
                    Add(found);
                }
                found.Value = value;
            }
        }

        /// <summary>
        /// Unlike GenericVariable.GetProperty, a missing name gives null here instead of an
        /// exception.
        /// </summary>
        public object GetProperty(string propertyName)
        {
            GenericVariable variable = this.GetVariable(propertyName);
            if (variable != null)
            {
                return new ExpressionValueProperty(variable, "Value");
            }
            return null;
        }

        public GenericVariable GetVariable(string name)
        {
            foreach (GenericVariable item in this)
            {
                if (item.Name == name)
                {
                    return item;
                }
            }
            return null;
        }        
    }
}
