/*
 * Carries only the id/token pair that names a data-index entry; handlers pass it to the bridge in
 * place of a bound object.
 */
namespace Telsalin.Data {
    public class DataBoundNamespaceReference {
        public int _id;
        public int _token;
        public DataBoundNamespaceReference(int id, int token) {
            _id = id;
            _token = token;
        }
    }
}
