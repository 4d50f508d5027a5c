// Stand-in for Rewired: binding of one action to one controller element; not the real library.
namespace Rewired
{
    public sealed class ActionElementMap
    {
        internal ActionElementMap(int actionId, int elementIdentifierId, string elementIdentifierName)
        {
            this.actionId = actionId;
            this.elementIdentifierId = elementIdentifierId;
            this.elementIdentifierName = elementIdentifierName;
        }

        public int actionId { get; private set; }

        public int elementIdentifierId { get; private set; }

        public string elementIdentifierName { get; private set; }
    }
}
