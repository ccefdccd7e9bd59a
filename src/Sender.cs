/*
 * Empty class with only a default constructor, holding no state or behaviour.
 */
namespace RecordIt
{
    class Sender
    {
        public Sender()
        {
        }
    }
}
