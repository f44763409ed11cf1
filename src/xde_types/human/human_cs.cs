/*
 * Defines three int-backed enums whose numeric values are what the serializer classes cast to and
 * from. controller_bone numbers the bones 0 to 13, and max = 14 equals the number of bones listed
 * before it.
 */
namespace xde_types.human {
        public enum controller_bone : int {
            head = 0,
            right_hand = 1,
            right_arm = 2,
            right_upperarm = 3,
            left_hand = 4,
            left_arm = 5,
            left_upperarm = 6,
            waist = 7,
            right_thigh = 8,
            right_leg = 9,
            right_foot = 10,
            left_thigh = 11,
            left_leg = 12,
            left_foot = 13,
            max = 14,
        }
        public enum controller_mode : int {
            disp = 0,
            pos = 1,
            rot = 2,
            none = 3,
        }
        public enum morpho_parameters_generator : int {
            basic = 0,
            intern = 1,
            xml = 2,
        }
}
