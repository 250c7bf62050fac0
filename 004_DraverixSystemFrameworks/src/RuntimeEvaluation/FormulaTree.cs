/*
 * Holds a tree of FormulaTreeNode objects, each carrying a Formula with a name, a description, an
 * expression and an input-parameter flag, and converts the tree to and from XML. The reader
 * constructor walks an XmlTextReader: a Formula element creates a node, a Formule element opens
 * that node's child list, and text inside Nume, Descriere, Expresie or InputValue fills the
 * current node. GetXml writes the same element names recursively, beneath a top-level Formule
 * element.
 */
using System;
using System.Xml;
using System.Diagnostics;

namespace Draverix.SystemFrameworks.RuntimeEvaluation
{
	public class FormulaTree
	{
		/// <summary>
		/// Default root holding a placeholder formula; it is replaced when the tree is read from
		/// XML.
		/// </summary>
		private FormulaTreeNode root = new FormulaTreeNode(new Formula("Arbore formule", "",""));

		public FormulaTreeNode Root
		{
			get{ return root; }
			set { root = value;}
		}
		
		//CONSTRUCTOR
		public FormulaTree()
		{}

		public FormulaTree(XmlTextReader reader)
		{
			BuildFormulaTree(reader);
		}
	
		private void BuildFormulaTree(XmlTextReader reader)
		{
			//read element
			FormulaTreeNode aCurrentTreeNode = new FormulaTreeNode(new Formula(String.Empty,String.Empty,String.Empty));
			// A holder node with no parent. The first top-level Formula becomes its child, and at
			// the end that child replaces it as root.
			root = aCurrentTreeNode;
			FormulaTreeNode aNodeFormula = aCurrentTreeNode;
			FormulaTreeNode aLastTreeNodeFormula = null;
			aCurrentTreeNode.Parent = null;
			
			//whitespaces will be ignored
			reader.WhitespaceHandling = WhitespaceHandling.None;
			// Records which field the next Text node fills: 1 Nume, 2 Descriere (Explicatii), 3
			// Expresie, 4 InputValue, 0 none.
			int aIntElementID=0;
			while(reader.Read())
			{
				Trace.WriteLine("Tip:" + reader.NodeType.ToString() + "(" + reader.Name + ")=" + reader.Value);
			
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.Name)
					{
						case "Formula":	
							aNodeFormula = new FormulaTreeNode(new Formula(String.Empty,String.Empty,String.Empty));
							// A new formula is attached under the node whose Formule list was
							// opened most recently.
							aNodeFormula.Parent=aLastTreeNodeFormula;
							aLastTreeNodeFormula.Nodes.Add(aNodeFormula);
							aIntElementID = 0;
							break;
							
						case "Formule":	
							aLastTreeNodeFormula = aNodeFormula;
							aIntElementID = 0;
							break;
							
						case "Nume":	
							aIntElementID = 1;
							break;
						
						case "Descriere":	
							aIntElementID = 2;
							break;
						
						case "Expresie":	
							aIntElementID = 3;
							break;
						
						case "InputValue":
							aIntElementID = 4;
							break;
						
					}
				}
				else
				{
					if (reader.NodeType == XmlNodeType.EndElement)
					{
						switch(reader.Name)
						{
							case "Formule":
								// Closing a Formule list steps back to the parent node. Later
								// sibling Formula elements then attach one level up. For example,
								// after B's list inside A's list closes, the current node returns
								// to A.
								aNodeFormula = aNodeFormula.Parent;
								aLastTreeNodeFormula = aNodeFormula;
								break;
							case "Nume":	
								break;
							case "Descriere":	
								break;
							case "Expresie":	
								break;
							case "InputValue":
								break;
						}
					}
					else
					{
						if (reader.NodeType == XmlNodeType.Text)
						{
							if (aIntElementID == 1)
							{
								aNodeFormula.Formula.Nume=reader.Value;
							}
							else
								if (aIntElementID == 2)
								{
									aNodeFormula.Formula.Explicatii=reader.Value;
								}
								
							if (aIntElementID == 3)
							{
								aNodeFormula.Formula.Expresie = reader.Value;
							}

							if (aIntElementID == 4)
							{
								// Boolean.Parse accepts "True" or "False" in any case, which
								// matches what GetXml writes with bool.ToString(). Any other text
								// throws FormatException.
								aNodeFormula.Formula.IsInputParameter = Boolean.Parse(reader.Value);
							}
						}		
					}
				}	
			}

			// Only the first top-level Formula becomes the root; other formulas directly under the
			// outermost Formule are not kept.
			root = (FormulaTreeNode)(root.Nodes[0]);
		}	

		public XmlDocument GetXml()
		{
			XmlDocument doc = new XmlDocument();
			XmlNode formulaArray = doc.CreateElement("Formule");
			doc.AppendChild(formulaArray);
			
			BuildXmlNode(root, formulaArray, doc); 

			return doc;
		}


		/// <summary>
		/// Writes one Formula element containing Nume, Descriere, Expresie and InputValue, followed
		/// by a Formule element that holds the children, depth first.
		/// </summary>
		private void BuildXmlNode(FormulaTreeNode formulaNode, XmlNode nodeParent, XmlDocument doc)
		{
			Formula formula = formulaNode.Formula;
			XmlNode mainNode = doc.CreateElement("Formula"); 
			
			XmlNode name = doc.CreateElement("Nume");
			name.InnerText = formula.Nume;
			mainNode.AppendChild(name);

			XmlNode description = doc.CreateElement("Descriere");
			description.InnerText = formula.Explicatii;
			mainNode.AppendChild(description);


			XmlNode expression = doc.CreateElement("Expresie");
			expression.InnerText = formula.Expresie;
			mainNode.AppendChild(expression);

			XmlNode inputType = doc.CreateElement("InputValue");
			inputType.InnerText = formula.IsInputParameter.ToString();
			mainNode.AppendChild(inputType);

			XmlNode formulae = doc.CreateElement("Formule");
			formulae.InnerText = String.Empty;

			foreach(FormulaTreeNode child in formulaNode.Nodes)
				BuildXmlNode(child, formulae, doc); 

			mainNode.AppendChild(formulae);

			nodeParent.AppendChild(mainNode);
  		}
	}
}
