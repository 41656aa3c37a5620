/*
 * Extension that builds the list of named positions for an axis. For Leadshine cards the positions
 * come from ConfigPos; otherwise they come from a MotionPositionParameter.
 */
using ZalmeFen.Device;
using ZalmeFen.Device.Motion;
using ZalmeFen.Device.Model;
using System.Collections.ObjectModel;
using System.Linq;
using ConfigResolver;
using ZalmeFen.Device.Drivers;

namespace ZalmeFen.ManagerService
{
    public static class PositionService
    {
        public static ObservableCollection<AxisPosItem> GetPosItem(this IAxis axis, MotionPositionParameter mp)
        {
            if ((axis.Parent.ConnectId as AxisCardPO).AxisCardType == EnumCardType.Leadshine)
            {

                // Indexed by axis.Id, and an Id past the end gives null.
                if (ConfigPos.GetInstance().PosItemList.Count > axis.Id)
                { return new ObservableCollection<AxisPosItem>(ConfigPos.GetInstance().PosItemList[(int)axis.Id]); }
                return null;

            }
            else
            {
                if (mp == null)
                {
                    return null;
                }
                return
              new ObservableCollection<AxisPosItem>(
              mp.Items
              .Where(w => w.Id == axis.Axis.ID)
              .Select(w =>
              {
                  var apitem = new AxisPosItem { Name = w.Name, Position = w.Position };
                  // The closure reads apitem.Position when triggered, so an edit made to the item
                  // before then is the position moved to.
                  apitem.TriggerPosition = () => axis.AbsoluteMove((double)apitem.Position);
                  return apitem;
              }
              ));
            }

        }
    }

}
