/*
 * Wraps a field whose base value is a bool, set to true and marked initialized at construction,
 * and reads or writes it through a typed Value property.
 */
namespace LorvaVel
{
    public class BooleanField : Field
    {
        internal BooleanField(FieldDefinition definition) : base(definition, typeof(bool)) 
        {
            m_Definition = definition;
            base.Value = true; 
            m_Initialized = true;
        }
        public bool Value
        {
            get 
            {
                return ((bool)(base.Value)); 
            }
            
            set 
            { 
                base.Value = value; 
            }
        }
    }

 
}
