/*
 * Callbacks for initialization, for being killed, and for a person reaching a new block.
 */
using UnityEngine;

public interface OnInitializationListener
{
    void onInitialize();
}

public interface OnKillListener
{
    void onKill();
}

public interface OnReachNewBlockListener
{
    void onReachNewBlock(Person person);
}
