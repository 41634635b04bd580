/*
 * Names and describes one parameter of a function signature. Display is copied from Name at
 * construction and does not follow later changes to Name.
 */
using System;

namespace Bratalin.Validator.BuiltInFunctions
{
    [Serializable]
    class ParameterInfo
    {
        public string Name { get; set; }
        public string Display { get; private set; }
        public string Description { get; set; }
        public ParameterInfo(string name, string description)
        {
            Name = name;
            Display = Name;
            Description = description;
        }
    }
}
