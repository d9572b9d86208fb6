/*
 * Carries the options for a retrieval request: a constraint object of type T, which is null until
 * set, and a flag that also requests extended information.
 */
namespace Daltavo.VisualStudio.SchemaModel
{
    internal class RetrieveObjectsInfo<T> where T : class
    {
        private T constraint;
        private bool retrieveExtendedInformation;

        public T Constraint
        {
            get {return constraint;}
            set {constraint = value;}
        }

        public bool RetrieveExtended
        {
            get {return retrieveExtendedInformation;}
            set {retrieveExtendedInformation = value;}
        }
    }
}
