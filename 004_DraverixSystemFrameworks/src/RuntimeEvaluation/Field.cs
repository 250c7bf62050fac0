/*
 * Value type holding a field's type, name, definition text and an integer id; the constructor only
 * copies its four arguments into the public fields.
 */
using System;

namespace Draverix.SystemFrameworks.RuntimeEvaluation
{
    public struct Field
    {
        public FieldType type;
        public String fieldName;
        public String fieldDefinition;
        public int IdPyMentiune;

        public Field(FieldType type, String fieldName, String fieldDefinition, int IdPyMentiune)
        {
            this.type = type;
            this.fieldName = fieldName;
            this.fieldDefinition = fieldDefinition;
            this.IdPyMentiune = IdPyMentiune;
        }
    }
}
