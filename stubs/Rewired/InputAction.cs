// Stand-in for Rewired: an input action of the setup; not the real library.
namespace Rewired
{
    public sealed class InputAction
    {
        internal InputAction(int id, string name, string descriptiveName, int categoryId)
        {
            this.id = id;
            this.name = name;
            this.descriptiveName = descriptiveName;
            this.categoryId = categoryId;
        }

        public int id { get; private set; }

        public string name { get; private set; }

        public string descriptiveName { get; private set; }

        public int categoryId { get; private set; }
    }
}
