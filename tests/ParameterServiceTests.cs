/*
 * Tests the parameter layer. IParameter sets composed through MEF read their Parameters/<type>.xml
 * files. GetParameter hands out copies that UpdateCopy writes back. Renaming a taught position
 * raises a change notice. CutterParameter lists are written and read back. Recipe parameters are
 * stored through an IRecipeService and RecipeTabModelBase. A proxy factory routes parameter
 * creation and paths by type name. The classes above the tests are helpers: ScreenSet is exported
 * so Root.Sets finds it beside the component's own sets, CutRecipe is a cloneable recipe,
 * RecipePage stands in for the host's recipe page, and MoveProxy records what the factory hands
 * it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Xunit;

namespace ZalmeFen.ManagerService.Tests
{
    /// <summary>
    /// A caller's parameter set on a view model.
    /// </summary>
    [Export(typeof(IParameter))]
    public class ScreenSet : ScreenParameterBase
    {
        public string Mode { get; set; }
    }

    public class CutRecipe : IRecipeParameter
    {
        public double Depth { get; set; }

        public IRecipeParameter Clone()
        {
            // A memberwise copy is enough here because the only state is the value-typed Depth.
            return (IRecipeParameter)MemberwiseClone();
        }
    }

    /// <summary>
    /// The host's recipe page with one tab; the current recipe is read from CurRecipePath.
    /// </summary>
    class RecipePage : IRecipeService
    {
        public List<IRecipeParameter> RecipeParameters { get; } = new List<IRecipeParameter>();

        public string CurRecipePath { get; set; }

        public List<RecipeItemViewModel> RecipeItemList { get; } = new List<RecipeItemViewModel> { new RecipeItemViewModel { TabModel = new RecipeTabModelBase<CutRecipe>() } };

        public List<string> Opened { get; } = new List<string>();

        /// <summary>
        /// Clears the list first, so that each call leaves exactly one parameter per tab, read from
        /// the folder at CurRecipePath.
        /// </summary>
        public void ChangeRecipeToCurrent()
        {
            RecipeParameters.Clear();
            foreach (var tab in RecipeItemList)
            {
                tab.TabModel.Dir = CurRecipePath;
                tab.TabModel.Read();
                RecipeParameters.Add(tab.TabModel.Parameter);
            }
        }

        public void OpenParameter(string typeFullName)
        {
            // Records each request, so a test can check which type the service asked the page to
            // open.
            Opened.Add(typeFullName);
        }
    }

    class MoveProxy : IParameterProxy
    {
        /// <summary>
        /// This proxy serves only MotionMoveParameter; the test asserts that a Recipes set is not
        /// passed to it.
        /// </summary>
        public string ParameterType => typeof(MotionMoveParameter).FullName;

        public List<IParameter> Created { get; } = new List<IParameter>();

        public void CreateParameters(IParameter p)
        {
            Created.Add(p);
        }

        public ParameterPath GetParameterPath()
        {
            return new ParameterPath { Dir = "Motion", FileName = "Move.xml" };
        }
    }

    public class ParameterServiceTests
    {
        [Fact]
        public void ComposedSetsReadTheirFiles()
        {
            var root = Root.Make();
            var files = new Dictionary<string, string>
            {
                ["MotionMoveParameter"] = "<MoveParameterList><MotionMoveParameterItem><AxisNum>1</AxisNum><MoveParameterList><SegmentionMoveParameterItem><Velocity>7</Velocity></SegmentionMoveParameterItem></MoveParameterList></MotionMoveParameterItem></MoveParameterList>",
                ["MotionPositionParameter"] = "",
                ["Recipes"] = "<CurrentRecipeName>R1</CurrentRecipeName>",
                ["ScreenSet"] = "<Mode>Auto</Mode>",
            };
            foreach (var file in files)
            {
                // Each file wraps its value in a root element named after the key, for example
                // <ScreenSet><Mode>Auto</Mode></ScreenSet>.
                File.WriteAllText(Path.Combine(root, "Parameters\\" + file.Key + ".xml"), "<" + file.Key + ">" + file.Value + "</" + file.Key + ">");
            }
            var service = new ParameterService(Root.Sets().ToList());

            Assert.True(service.Read());
            Assert.Equal(7, service.GetParameter<MotionMoveParameter>().MoveParameterList[0].MoveParameterList[0].Velocity);
            Assert.Equal("R1", service.GetParameter<Recipes>().CurrentRecipeName);
            Assert.Equal("Auto", service.GetParameter<ScreenSet>().Mode);
            // A service built with no sets returns false from Read.
            Assert.False(new ParameterService(null).Read());
        }

        [Fact]
        public void ACopysSegmentEditsStayInTheCopyUntilWrittenBack()
        {
            var sets = Root.Sets();
            var service = new ParameterService(sets.ToList());
            var shared = sets.OfType<MotionMoveParameter>().Single();
            shared.MoveParameterList.Add(new MotionMoveParameterItem { AxisNum = 0, MoveParameterList = { new SegmentionMoveParameterItem { Velocity = 10 } } });

            // GetParameter returns a copy: editing the copy's segment leaves the composed instance
            // at 10.
            var copy = service.GetParameter<MotionMoveParameter>();
            copy.MoveParameterList[0].MoveParameterList[0].Velocity = 20;
            Assert.Equal(10, shared.MoveParameterList[0].MoveParameterList[0].Velocity);

            // UpdateCopy writes the copy back, so a later GetParameter sees 20.
            copy.UpdateCopy(copy);
            Assert.Equal(20, service.GetParameter<MotionMoveParameter>().MoveParameterList[0].MoveParameterList[0].Velocity);
        }

        [Fact]
        public void RenamingATaughtPositionNotifiesItsBinding()
        {
            var sets = Root.Sets();
            sets.OfType<MotionPositionParameter>().Single().Items.Add(new MotionPositionParameterItem("X", 1) { Name = "P1" });
            var item = new ParameterService(sets.ToList()).GetParameter<MotionPositionParameter>().Items[0];
            var changed = new List<string>();
            item.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // The rename raises PropertyChanged once, for Name only.
            item.Name = "P2";

            Assert.Equal(new[] { "Name" }, changed);
        }
    
        [Fact]
        public void CutterParametersAreWrittenAndReadBack()
        {
            var file = Path.Combine(Root.Make(), "Cutters.xml");
            var writer = new ParameterService(null) { Parameters = { new CutterParameter { ParameterType = "Knife", Sn = "K1", Name = "切刀" } } };
            var reader = new ParameterService(null);

            // The writer's list is filled through the collection initializer; Write and Read take
            // an explicit file path.
            Assert.True(writer.Write(file));
            Assert.True(reader.Read(file));
            Assert.Equal("切刀", reader.Parameters.Single().Name);

            File.WriteAllText(file, "not xml");
            // A failed read returns false and keeps the list read before, so K1 is still there.
            Assert.False(reader.Read(file));
            Assert.Equal("K1", reader.Parameters.Single().Sn);
        }

        [Fact]
        public void RecipeParametersAreWrittenAndReadFromTheRecipe()
        {
            Root.Make();
            var page = new RecipePage { CurRecipePath = Path.Combine(GlobalPathHelper.G_RecipeConfigurePath, "R1") };
            Directory.CreateDirectory(page.CurRecipePath);
            var service = new ParameterService(null) { IMessage = page };
            // A service with no IMessage page returns null for any recipe parameter.
            Assert.Null(new ParameterService(null).GetRecipeParameter<CutRecipe>());

            // Writing a recipe asks the page to open its type; the value can then be read from the
            // current recipe.
            service.Write(new CutRecipe { Depth = 2 });
            Assert.Equal(new[] { typeof(CutRecipe).FullName }, page.Opened);
            Assert.Equal(2, service.GetRecipeParameter<CutRecipe>().Depth);
            // ReadRecipe looks up the recipe folder by PPID. R1 holds the written Depth; R2 has no
            // folder and gives null.
            Assert.Equal(2, service.ReadRecipe<CutRecipe>(new RecipeItem { PPID = "R1" }).Single().Depth);
            Assert.Null(service.ReadRecipe<CutRecipe>(new RecipeItem { PPID = "R2" }));

            var tab = page.RecipeItemList[0].TabModel;
            service.RecipeParameters.Add(tab);
            // GetRecipeOpenParameter returns the tab of the matching recipe type from
            // RecipeParameters.
            Assert.Same(tab, service.GetRecipeOpenParameter<CutRecipe>());
        }

        [Fact]
        public void ARecipeTabIsWrittenReadCopiedAndDeleted()
        {
            var root = Root.Make();
            var tab = new RecipeTabModelBase<CutRecipe> { Dir = root };
            // New(null) gives the tab a default CutRecipe to edit before writing.
            tab.New(null);
            ((CutRecipe)tab.Parameter).Depth = 3;
            tab.Write();
            var reader = new RecipeTabModelBase<CutRecipe> { Dir = root };

            reader.Read();
            var read = (CutRecipe)reader.Parameter;
            Assert.Equal(3, read.Depth);
            reader.Copy();
            // Copy replaces the parameter with a new instance that keeps the same values.
            Assert.NotSame(read, reader.Parameter);
            Assert.Equal(3, ((CutRecipe)reader.Parameter).Depth);
            reader.Delete();
            // After Delete, reading again yields a default recipe with Depth 0.
            reader.Read();
            Assert.Equal(0, ((CutRecipe)reader.Parameter).Depth);
        }

        [Fact]
        public void ProxiesServeTheirParameterType()
        {
            // Service is a shared factory, so the proxy is removed again at the end of the test.
            var factory = ParameterCreateFactoryService.Service;
            var proxy = new MoveProxy();
            var move = new MotionMoveParameter();
            factory.ParametersInit.Add(proxy);

            factory.CreateParameters(move);
            factory.CreateParameters(new Recipes());
            Assert.Same(move, Assert.Single(proxy.Created));
            Assert.Equal("Move.xml", factory.GetParameterPath(typeof(MotionMoveParameter)).FileName);
            // No proxy serves Recipes, so its path is null.
            Assert.Null(factory.GetParameterPath(typeof(Recipes)));
            factory.ParametersInit.Remove(proxy);
        }
    }
}
