/*
 * Tree node wrapping a Formula with an untyped list of children and a settable parent link;
 * nothing ties the two together, so code adding a node to Nodes must also set its Parent.
 */
using System.Collections;

namespace Draverix.SystemFrameworks.RuntimeEvaluation
{
    public class FormulaTreeNode
    {
        /// <summary>
        /// Holds children as plain objects, so readers cast each entry back.
        /// </summary>
        private ArrayList nodes = new ArrayList();
        public ArrayList Nodes
        {
            get
            {
                return nodes;
            }
        }

        private Formula formula = null;
        

        private FormulaTreeNode parent;
        public FormulaTreeNode Parent
        {
            get
            {
                return parent;
            }

            set
            {
                parent = value;
            }
        }

        public FormulaTreeNode(Formula formula)
        {
            this.formula = formula;
        }

        public Formula Formula
        {
            get
            {
                return formula;
            }
            set
            {
                formula = value;
            }
        }
    }
}
