// Stand-in for Entitas.CodeGenerator's PoolAttribute: tags a component with the pool it belongs to.
using System;

namespace Entitas.CodeGenerator
{
    public class PoolAttribute : Attribute
    {
        public readonly string tag;

        public PoolAttribute(string tag)
        {
            this.tag = tag;
        }
    }
}
