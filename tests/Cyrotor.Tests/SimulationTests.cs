/*
 * Builds simulation objects from descriptors and checks the values, prerequisites and tooltip
 * lines they produce. The helpers Descriptor, Property and Modifier fill their XML-mapped members
 * through Set, as a definition file would. Planet hangs a child object under an empire. Each test
 * adds descriptors or children, calls Refresh, and then reads values, so a change shows only after
 * the next Refresh.
 */
using System.Reflection;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using Xunit;

namespace Cyrotor.Tests
{
	// The simulation: descriptors added to objects change their properties through the paths of
	// their modifiers; prerequisites check objects by path or by expression.
	public class SimulationTests
	{
		[Fact]
		public void ModifiersApplyByPriorityAndOperationAndRemovingADescriptorUndoesThem()
		{
			SimulationObject empire = new SimulationObject("Empire");
			empire.AddDescriptor(Descriptor("ClassEmpire", new[] { Property("Production", 10f) },
				Modifier("Production", "Addition", "5", 0f),
				Modifier("Production", "Multiplication", "2", 0f),
				Modifier("Production", "Percent", "0.5", 0f),
				Modifier("Production", "Subtraction", "4", 1f),
				Modifier("Production", "Division", "2", 1f)));
			empire.Refresh();
			// Priority 0: (10 + 5) * 2 + 50% of 10 = 35; priority 1: (35 - 4) / 2 = 15.5.
			Assert.Equal(15.5f, empire.GetPropertyValue("Production"));

			// Descriptor passes null properties, so Bonus is attached afterwards; it arrives with
			// the descriptor and lets $(Bonus) resolve to 3. At priority 2, Force sets 100 and the
			// addition gives 103.
			SimulationDescriptor force = Descriptor("Force", null,
				Modifier("Production", "Force", "100", 2f),
				Modifier("Production", "Addition", "$(Bonus)", 2f));
			force.SimulationPropertyDescriptors = new[] { Property("Bonus", 3f) };
			empire.AddDescriptor(force);
			empire.Refresh();
			Assert.Equal(103f, empire.GetPropertyValue("Production"));

			// A modifier that reads another property follows it.
			empire.SetPropertyBaseValue("Bonus", 7f);
			empire.Refresh();
			// The base value of Bonus is now 7, so Force 100 plus 7 gives 107.
			Assert.Equal(107f, empire.GetPropertyValue("Production"));

			// Flat sets the value and is the only modifier of its priority.
			SimulationDescriptor flat = Descriptor("Flat", null, Modifier("Production", "Flat", "7", 3f), Modifier("Production", "Addition", "1000", 3f));
			empire.AddDescriptor(flat);
			empire.Refresh();
			// Flat 7 at priority 3 wins even though an Addition of 1000 shares its priority.
			Assert.Equal(7f, empire.GetPropertyValue("Production"));

			empire.RemoveDescriptor(flat);
			empire.RemoveDescriptor(force);
			empire.Refresh();
			// Removing both descriptors brings back the 15.5 from priority 0 and 1. The Bonus
			// property and the Force tag leave with the descriptor that brought them.
			Assert.Equal(15.5f, empire.GetPropertyValue("Production"));
			Assert.False(empire.ContainsProperty("Bonus"));
			Assert.False(empire.Tags.Contains("Force"));
		}

		[Fact]
		public void PathsClimbToAParentAndFilterByTag()
		{
			SimulationObject empire = new SimulationObject("Empire");
			empire.AddDescriptor(Descriptor("ClassEmpire", new[] { Property("Production", 10f) },
				Modifier("Food", "Addition", "2", 0f, "ClassEmpire/ClassPlanet,TagRich")));
			SimulationObject poor = Planet(empire, "Poor");
			SimulationObject rich = Planet(empire, "Rich");
			SimulationDescriptor tagRich = Descriptor("TagRich", null);
			rich.AddDescriptor(tagRich);
			// Only the empire is refreshed, yet the asserts below read the planets' values too.
			// Production is 10 + 5 + 5 = 20, one +5 from each Planet's "../ClassEmpire" modifier.
			empire.Refresh();

			// Each planet adds 5 to the production of the empire above it.
			Assert.Equal(20f, empire.GetPropertyValue("Production"));
			// Only the planet with the tag gets the empire's food bonus.
			Assert.Equal(1f, poor.GetPropertyValue("Food"));
			Assert.Equal(3f, rich.GetPropertyValue("Food"));

			// A tag added later brings the modifier; a child taken away takes its own.
			poor.AddDescriptor(tagRich);
			empire.RemoveChild(rich);
			empire.Refresh();
			// The detached planet is refreshed on its own. Its food falls back to 1 and the empire
			// drops to 10 + 5 = 15.
			rich.Refresh();
			Assert.Equal(3f, poor.GetPropertyValue("Food"));
			Assert.Equal(1f, rich.GetPropertyValue("Food"));
			Assert.Equal(15f, empire.GetPropertyValue("Production"));
		}

		// A count modifier whose multiplier reads another property follows it.
		[Fact]
		public void ACountModifierFollowsItsMultiplierProperty()
		{
			SimulationObject empire = new SimulationObject("Empire");
			// Set is nested because it returns its element. The count covers the two ClassPlanet
			// children, and each is weighted by Bonus: 2 × 2 = 4, then 2 × 3 = 6 below.
			// TargetProperty and Operation are assigned directly instead.
			CountSimulationModifierDescriptor count = Set(Set(new CountSimulationModifierDescriptor(), "Multiplier", "$(Bonus)"), "CountPath", "ClassEmpire/ClassPlanet");
			count.TargetProperty = "Science";
			count.Operation = SimulationModifierDescriptor.ModifierOperation.Addition;
			empire.AddDescriptor(Descriptor("ClassEmpire", new[] { Property("Production", 10f), Property("Science", 0f), Property("Bonus", 2f) }, count));
			Planet(empire, "First");
			Planet(empire, "Second");
			empire.Refresh();
			Assert.Equal(4f, empire.GetPropertyValue("Science"));

			empire.SetPropertyBaseValue("Bonus", 3f);
			empire.Refresh();
			Assert.Equal(6f, empire.GetPropertyValue("Science"));
		}

		[Fact]
		public void PrerequisitesHoldOrFailOnTheObject()
		{
			SimulationObject empire = new SimulationObject("Empire");
			empire.AddDescriptor(Descriptor("ClassEmpire", new[] { Property("Production", 10f) }));
			SimulationObject planet = Planet(empire, "Planet");
			empire.Refresh();
			PrerequisiteContext context = new PrerequisiteContext(planet);
			// The empire is registered under the context name, so $(Context):Production reads its
			// 20. Paths are still resolved from the planet.
			context.Register(InterpreterContext.ContextName, empire);

			// The planet's parent carries ClassEmpire; the second argument inverts the result, as
			// the third assert shows.
			Assert.True(new PathPrerequisite("../ClassEmpire", false).Check(context));
			Assert.False(new PathPrerequisite("../ClassMinorEmpire", false).Check(context));
			Assert.True(new PathPrerequisite("../ClassMinorEmpire", true).Check(context));
			// 20 >= 15 is true and the path finds the planet, so the whole expression holds.
			Assert.True(Interpreted("$(Context):Production >= 15 && $Path(ClassEmpire/ClassPlanet)").Check(context));
			// 20 * 2 = 40 is not above 40, and the count is exactly 1, so both sides fail.
			Assert.False(Interpreted("$(Context):Production * 2 > 40 || $Count(ClassEmpire/ClassPlanet) != 1").Check(context));
			// The unclosed parenthesis makes tokenizing throw.
			Assert.Throws<InterpreterTokenizeException>(() => Interpreter.TokenizeToReversePolishNotation("$(Context):Production >= (15"));
		}

		// The tooltip lines that a descriptor's modifiers read as.
		[Fact]
		public void TooltipLinesSkipHiddenAndNeutralModifiersAndSignTheirValues()
		{
			SimulationModifierDescriptor hidden = Modifier("Food", "Addition", "3", 0f);
			hidden.TooltipHidden = true;
			SimulationDescriptor descriptor = Descriptor("Bonus", null,
				Modifier("Production", "Addition", "5", 0f),
				Modifier("Production", "Multiplication", "1", 0f),
				Modifier("Science", "Percent", "0.25", 0f),
				Modifier("Approval", "Addition", "-2", 0f),
				hidden);
			Cyrotor.Unity.Gui.SimulationEffect.SimulationEffectParser parser = new Cyrotor.Unity.Gui.SimulationEffect.SimulationEffectParser();
			System.Collections.Generic.List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> lines = null;
			// The 2 passed here comes back as each line's TurnDuration.
			parser.ParseSimulationDescriptor(descriptor, ref lines, "ClassEmpire", null, false, null, true, false, 2, 1f);

			// A multiplication by 1 changes nothing, and a hidden modifier is not read.
			Assert.Equal(new[] { "+5", "+25%", "-2" }, lines.ConvertAll(line => line.Operator + line.Value).ToArray());
			Assert.All(lines, line => Assert.Equal("2", line.TurnDuration));

			Tags ignored = new Tags();
			ignored.AddTag(Cyrotor.Unity.Gui.SimulationEffect.SimulationEffectParser.IgnoreTooltipHidden);
			lines = null;
			parser.ParseSimulationDescriptor(descriptor, ref lines, "ClassEmpire", ignored);
			// With the ignore tag, the hidden modifier is read too. It comes fourth, after +5,
			// +25% and -2, since the neutral line is still dropped.
			Assert.Equal("+3", lines[3].Operator + lines[3].Value);
		}

		/// <summary>
		/// Gives the new object ClassPlanet, 1 Food and a +5 Production modifier on its ClassEmpire
		/// parent, then attaches it as the empire's child.
		/// </summary>
		private static SimulationObject Planet(SimulationObject empire, string name)
		{
			SimulationObject planet = new SimulationObject(name);
			planet.AddDescriptor(Descriptor("ClassPlanet", new[] { Property("Food", 1f) },
				Modifier("Production", "Addition", "5", 0f, "../ClassEmpire")));
			empire.AddChild(planet);
			return planet;
		}

		private static InterpreterPrerequisite Interpreted(string expression)
		{
			return Set(new InterpreterPrerequisite(), "PrerequisiteContent", expression);
		}

		private static SimulationDescriptor Descriptor(string name, SimulationPropertyDescriptor[] properties, params SimulationModifierDescriptor[] modifiers)
		{
			return Set(new SimulationDescriptor { SimulationPropertyDescriptors = properties, SimulationModifierDescriptors = modifiers }, "Name", name);
		}

		private static SimulationPropertyDescriptor Property(string name, float baseValue)
		{
			return Set(Set(new SimulationPropertyDescriptor(), "Name", name), "BaseValue", baseValue);
		}

		private static SimulationModifierDescriptor Modifier(string target, string operation, string value, float priority, string path = "")
		{
			SingleSimulationModifierDescriptor modifier = Set(new SingleSimulationModifierDescriptor(), "Value", value);
			modifier.TargetProperty = target;
			// The operation is parsed by its enum name; Enum.Parse throws on a name the enum
			// lacks. The empty default path leaves the modifier on its own object.
			modifier.Operation = (SimulationModifierDescriptor.ModifierOperation)System.Enum.Parse(typeof(SimulationModifierDescriptor.ModifierOperation), operation);
			modifier.Priority = priority;
			modifier.XmlSerializablePath = path;
			return modifier;
		}

		// Sets what a definition file gives an attribute or a text (the loader's part).
		private static T Set<T>(T element, string name, object value)
		{
			// Checks only properties marked XmlAttribute or XmlText and matches them by the
			// attribute's name, or by the property name when none is given. The first match is
			// set, so "BaseValue" receives the float as given, and SetValue throws if the type
			// differs.
			foreach (PropertyInfo property in element.GetType().GetProperties())
			{
				XmlAttributeAttribute attribute = property.GetCustomAttribute<XmlAttributeAttribute>();
				string attributeName = attribute != null && !string.IsNullOrEmpty(attribute.AttributeName) ? attribute.AttributeName : property.Name;
				if (attributeName == name && (attribute != null || property.GetCustomAttribute<XmlTextAttribute>() != null))
				{
					property.SetValue(element, value);
					return element;
				}
			}
			// No mapped member carries that name.
			throw new System.ArgumentException(name);
		}
	}
}
