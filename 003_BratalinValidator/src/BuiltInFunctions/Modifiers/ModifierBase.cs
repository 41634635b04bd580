/*
 * Base class and registry for script modifiers, each identified by its Name. The static
 * constructor scans the Validator assembly, creates one instance of every concrete subclass and
 * keys it by Name. Get then looks a name up and builds a fresh instance of that type for the
 * caller's location.
 */
namespace Bratalin.Validator.BuiltInFunctions.Modifiers
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Execution;

    using Parser;

    using TransportProviders;

    #endregion

    [Serializable]
    internal abstract class ModifierBase
    {
        #region Static Fields

        public readonly static Dictionary<string, ModifierBase> BuiltInModifiers;

        #endregion

        #region Fields

        public readonly ScriptLocation Location;

        #endregion

        #region Constructors and Destructors

        static ModifierBase()
        {
            // Every subclass needs a public constructor taking one ScriptLocation, and two
            // subclasses with the same Name make ToDictionary throw, which fails type
            // initialization.
            BuiltInModifiers = Assembly.GetAssembly(typeof (Validator)).GetModules()
                .SelectMany(x => x.GetTypes())
                .Where(x => x.IsSubclassOf(typeof (ModifierBase)))
                .Where(x => !x.IsAbstract)
                .Select(x => Activator.CreateInstance(x, new ScriptLocation(string.Empty, -1)))
                .Cast<ModifierBase>()
                .ToDictionary(x => x.Name, y => y);
        }

        protected ModifierBase(ScriptLocation location)
        {
            Location = location;
        }

        #endregion

        #region Public Properties

        public abstract string Name { get; }

        #endregion

        #region Public Methods and Operators

        public static ModifierBase Get(ScriptLocation location, string name)
        {
            // Lookup uses the default case-sensitive comparer, so "Count" finds nothing and the
            // method returns null.
            if (!BuiltInModifiers.ContainsKey(name))
                return null;

            return Activator.CreateInstance(BuiltInModifiers[name].GetType(), location) as ModifierBase;
        }

        public abstract object DoModification(Scope scope, Variable v, object val);

        public abstract bool IsValid(Scope scope, Variable v, object val);

        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
