/*
 * Checks how TestProgram orders and numbers its items through add, remove and move, reading each
 * item's position and name from getTestList.
 */
using System.Linq;
using testprogram;
using testprogram.testitem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PTool.Tests
{
    public class TestListTests
    {
        private static string Names(TestProgram p_Program)
        {
            return string.Join(",", p_Program.getTestList().Select(i => i.Position + ":" + i.getTestName()));
        }

        [Fact]
        public void AddRemoveAndMoveKeepThePositionsInListOrder()
        {
            TestProgram program = new TestProgram();
            program.addAfterTestItem(-1, new ConnectDevice(0, 0, "A"));
            program.addAfterTestItem(0, new DeviceInfo(15, 0, "C"));
            program.addBeforeTestItem(1, new DeviceInfo(107, 0, "B"));
            // A position past the list appends with addAfterTestItem and inserts at the front with
            // addBeforeTestItem, which is how Z lands at 0.
            program.addAfterTestItem(99, new NoiseTest(0, 0, "D"));
            program.addBeforeTestItem(99, new OpenShort(0, 0, "Z"));
            Assert.Equal("0:Z,1:A,2:B,3:C,4:D", Names(program));
            Assert.Equal(5, program.getItemCount());

            program.removeTestItem(0);
            program.updatePositions();
            Assert.Equal("0:A,1:B,2:C,3:D", Names(program));

            // Moving A down gives B,A,C,D, and moving D up gives B,A,D,C. The end items cannot
            // move further, so those calls return false.
            Assert.True(program.moveDownTestItem(program.getTestItem(0)));
            program.updatePositions();
            Assert.True(program.moveUpTestItem(program.getTestItem(3)));
            program.updatePositions();
            Assert.False(program.moveDownTestItem(program.getTestItem(3)));
            Assert.False(program.moveUpTestItem(program.getTestItem(0)));
            Assert.Equal("0:B,1:A,2:D,3:C", Names(program));
            // A position with no item yields an item named Default.
            Assert.Equal("Default", program.getTestItem(7).getTestName());

            // Without renumbering no item holds position 0: nothing is inserted there.
            program.removeTestItem(0);
            program.addAfterTestItem(0, new DeviceInfo(15, 0, "E"));
            program.addBeforeTestItem(0, new DeviceInfo(15, 0, "E"));
            Assert.Equal("1:A,2:D,3:C", Names(program));
        }
    }
}
