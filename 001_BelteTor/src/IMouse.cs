using BelteTor;

namespace BelteTor
{
}
