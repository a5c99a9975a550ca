/*
 * Declares an empty internal class GeologyCommands with no members.
 */
using CM2Util;
using EntityOperators;
using devDept.Eyeshot.Entities;
using RFC;
using JointBlock_Model.Model;
using JointBlock_UI.ViewModel;
using System.Windows;

namespace JointBlock_UI.CommandEvents
{
    class GeologyCommands
    {
    }
}
