/*
 * Empty conversation registered under the Dialog factory as TestDialog.
 */
using UnityEngine;

[FactoryAttribute("Dialog", "TestDialog")]
public class TestDialog : Conversation
{

}
