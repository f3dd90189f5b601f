/*
 * Holds a shared random generator and a global readiness flag.
 */
using UnityEngine;
using System;
using System.Net.Sockets;

public class Engine
{
    public static System.Random random = new System.Random();

    public static bool ready = false;

    public Engine()
    {

    }
}
