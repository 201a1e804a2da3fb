/*
 * Declares an empty MReport class with no members.
 */
using Caldavo.Assets;
using UnityEngine;

namespace Caldavo
{
    public class MReport
    {

    }
}
