/*
 * Session modes: single, private, protected, public, friend and local.
 */
using System;

public enum SessionMode
{
	Single,
	Private,
	Protected,
	Public,
	Friend,
	Local
}
